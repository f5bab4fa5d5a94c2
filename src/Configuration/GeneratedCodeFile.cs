namespace Configuration;

/// <summary>
/// One generated file: RelativePath is where it goes below the output folder.
/// </summary>
internal sealed class GeneratedCodeFile
{
    public string FileName { get; init; } = string.Empty;

    public string RelativePath { get; init; } = string.Empty;

    public string FullPath { get; init; } = string.Empty;

    public string Content { get; init; } = string.Empty;

    public string Category { get; init; } = string.Empty;
}
