namespace PrivoTro.Models.Common;

/// <summary>How serious a validation finding is, from an informational pass up to an error.</summary>
public enum ConfigValidationSeverity
{
    Pass,
    Info,
    Hint,
    Warning,
    Error
}

/// <summary>One validation finding: its severity, the parameter it concerns and the message.</summary>
public sealed record ConfigValidationFinding(ConfigValidationSeverity Severity, string Parameter, string Message)
{
    public override string ToString() => $"{Severity} {Parameter}: {Message}";
}

/// <summary>The findings of one validation pass, in the order they were reported.</summary>
public sealed class ConfigValidation
{
    public ConfigValidation(IReadOnlyList<ConfigValidationFinding> findings)
    {
        Findings = findings;
    }

    public IReadOnlyList<ConfigValidationFinding> Findings { get; }

    public bool HasErrors => Findings.Any(f => f.Severity == ConfigValidationSeverity.Error);

    /// <summary>The error findings as text.</summary>
    public IReadOnlyList<string> Errors => Findings.Where(f => f.Severity == ConfigValidationSeverity.Error).Select(f => f.ToString()).ToList();

    public int CountBySeverity(ConfigValidationSeverity severity) => Findings.Count(f => f.Severity == severity);
}
