/*
 * Declares the status enums and turns two of them into display texts through extension methods. A
 * value with no arm of its own, such as NotGenerated or NotLoaded, falls to the default text.
 */
namespace App.Dialogs;

public enum CodeGenerationStatus
{
    NotGenerated,
    Generated,
    GeneratedWithWarnings,
    Exported,
    Failed
}

public enum NetworkLoadStatus
{
    NotLoaded,
    /// <summary>
    /// NetworkController sets Loaded when the findings include an error and Validated when none do.
    /// </summary>
    Loaded,
    Validated,
    Failed
}

public enum NetworkStatus
{
    NoProject,
    Ready,
    Error
}

/// <summary>
/// The status bar and status label texts of the status enums.
/// </summary>
public static class StatusText
{
    public static string ToStatusText(this CodeGenerationStatus status) => status switch
    {
        CodeGenerationStatus.Generated => "Generated",
        CodeGenerationStatus.GeneratedWithWarnings => "Generated with warnings",
        CodeGenerationStatus.Exported => "Exported",
        CodeGenerationStatus.Failed => "Generation failed",
        _ => "Not generated"
    };

    public static string ToStatusText(this NetworkLoadStatus status) => status switch
    {
        NetworkLoadStatus.Loaded => "Database loaded",
        NetworkLoadStatus.Validated => "Database loaded and validated",
        NetworkLoadStatus.Failed => "Database could not be loaded",
        _ => "No database loaded"
    };
}
