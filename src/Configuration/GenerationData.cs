using App.Dialogs;
using PrivoTro.Models;

namespace Configuration;

internal enum CodeGenerationMode
{
    FullNetwork,
    RxOnly,
    TxOnly,
    RxAndTxSplit,
    Demo
}

/// <summary>Whether validation errors of the conversion report stop the generation (Strict) or are only logged.</summary>
internal enum ValidationMode
{
    Strict,
    Lenient
}

/// <summary>The user's choices for the CAN code generation.</summary>
internal sealed class CodeGenerationOptions
{
    public CodeGenerationMode Mode { get; set; } = CodeGenerationMode.FullNetwork;

    public string Template { get; set; } = TemplateRegistry.DefaultTemplateId;

    public string OutputSubfolder { get; set; } = "Can";

    public bool AutoGenerateOnLoad { get; set; }

    /// <summary>The free version's limits always apply; nothing turns them off.</summary>
    public bool IgnoreFreeVersionLimits => false;
}

/// <summary>One generation run's input: the loaded database, where to write and how strictly to check.</summary>
internal sealed class NetworkContext
{
    private NetworkDatabase? filteredDatabase;

    public required NetworkDatabase Database { get; init; }

    /// <summary>The messages selected for generation and their signals, copied once from <see cref="Database"/>.</summary>
    public NetworkDatabase FilteredDatabase => this.filteredDatabase ??= DatabaseStatistics.KeepSelectedMessages(this.Database);

    public string OutputRoot { get; init; } = string.Empty;

    public CodeGenerationOptions Options { get; init; } = new();

    /// <summary>Lenient by default: the report's errors are logged and each back-end run checks its own database.</summary>
    public ValidationMode ValidationPolicy { get; init; } = ValidationMode.Lenient;
}

/// <summary>What the planner decided: the database to generate from and the ECU passes.</summary>
internal sealed class GenerationPlan
{
    public required NetworkDatabase FilteredDatabase { get; init; }

    public IReadOnlyList<string> SelectedEcuNames { get; init; } = Array.Empty<string>();

    /// <summary>One entry per pass; a null entry is the full-network pass.</summary>
    public IReadOnlyList<string?> EcuTargets { get; init; } = Array.Empty<string?>();

    public CodeGenerationMode Mode { get; init; }

    /// <summary>Every per-ECU mode writes each ECU's files to its own subfolder.</summary>
    public bool UseEcuSubfolders => this.Mode != CodeGenerationMode.FullNetwork;
}

/// <summary>A code-generation template: its back end and the entry script in its folder.</summary>
internal sealed class GenerationRequest
{
    public string TemplateId { get; init; } = string.Empty;

    public string BackendKind { get; init; } = string.Empty;

    public string EntryScript { get; init; } = string.Empty;
}

/// <summary>One back-end run: a database subset (one direction of one ECU, or the full network) and its folders.</summary>
internal sealed class ConversionJob
{
    public required NetworkDatabase Database { get; init; }

    public string Category { get; init; } = string.Empty;

    public string DatabaseName { get; init; } = string.Empty;

    public string DbcFileName { get; init; } = string.Empty;

    public string DbcLabel { get; init; } = string.Empty;

    public string WorkDirectory { get; init; } = string.Empty;

    public string OutputDirectory { get; init; } = string.Empty;

    public string? EcuNodeName { get; init; }
}

/// <summary>The request the back end's entry script reads, written as JSON.</summary>
internal sealed class ToolParameters
{
    public string Mode { get; init; } = string.Empty;

    public string FixturePath { get; init; } = string.Empty;

    public string OutputDirectory { get; init; } = string.Empty;

    public string DatabaseName { get; init; } = string.Empty;

    public string DbcLabel { get; init; } = string.Empty;

    public string? EcuNodeName { get; init; }

    public Dictionary<string, object?> ToDictionary() => new()
    {
        ["mode"] = this.Mode,
        ["fixturePath"] = this.FixturePath,
        ["outputDirectory"] = this.OutputDirectory,
        ["databaseName"] = this.DatabaseName,
        ["dbcLabel"] = this.DbcLabel,
        ["ecuNodeName"] = this.EcuNodeName,
    };
}

/// <summary>
/// The result of a CAN code generation run. A failed run keeps its log messages and counts; a
/// finished run adds its files and, through the report builder, its metrics and verification.
/// </summary>
internal sealed class CodeGenerationResult
{
    public bool Success { get; init; }

    public CodeGenerationStatus Status { get; init; } = CodeGenerationStatus.NotGenerated;

    public IReadOnlyList<GeneratedCodeFile> Files { get; init; } = Array.Empty<GeneratedCodeFile>();

    public IReadOnlyList<string> Messages { get; init; } = Array.Empty<string>();

    public string OutputDirectory { get; init; } = string.Empty;

    public int WarningCount { get; init; }

    public int ErrorCount { get; init; }

    public GenerationStatistics? Metrics { get; init; }

    public bool OutputVerified { get; init; }

    public IReadOnlyList<string> EngineeringInsights { get; init; } = Array.Empty<string>();

    public string CalculationMethodology { get; init; } = string.Empty;

    public IReadOnlyList<string> VerificationIssues { get; init; } = Array.Empty<string>();

    /// <summary>A failed run.</summary>
    public static CodeGenerationResult Failed(IReadOnlyList<string> messages, string outputDirectory, int warningCount, int errorCount) => new()
    {
        Success = false,
        Status = CodeGenerationStatus.Failed,
        Messages = messages.ToList(),
        OutputDirectory = outputDirectory,
        WarningCount = warningCount,
        ErrorCount = errorCount
    };

    /// <summary>A finished run; warnings make it GeneratedWithWarnings.</summary>
    public static CodeGenerationResult Completed(IReadOnlyList<GeneratedCodeFile> files, IReadOnlyList<string> messages, string outputDirectory, int warningCount) => new()
    {
        Success = true,
        Status = warningCount > 0 ? CodeGenerationStatus.GeneratedWithWarnings : CodeGenerationStatus.Generated,
        Files = files,
        Messages = messages.ToList(),
        OutputDirectory = outputDirectory,
        WarningCount = warningCount
    };
}

/// <summary>What the generator services are built for; the services take nothing from it yet.</summary>
internal sealed class ToolSetup
{
}

internal sealed class ToolConfiguration(ToolSetup setup) : IToolConfiguration
{
    public ToolSetup Setup { get; } = setup;
}
