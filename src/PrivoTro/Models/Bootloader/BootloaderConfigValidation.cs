namespace PrivoTro.Models.Bootloader;

/// <summary>One bootloader finding: its severity, the field it concerns and the message.</summary>
public sealed record BootloaderValidationFinding(BootloaderValidationSeverity Severity, string Field, string Message)
{
    public override string ToString() => $"{Field}: {Message}";
}

/// <summary>The findings of one bootloader validation, in the order they were reported.</summary>
public sealed class BootloaderConfigValidation
{
    public BootloaderConfigValidation(IReadOnlyList<BootloaderValidationFinding> findings)
    {
        Findings = findings;
    }

    public IReadOnlyList<BootloaderValidationFinding> Findings { get; }

    public bool HasErrors => Findings.Any(f => f.Severity == BootloaderValidationSeverity.Error);

    public IReadOnlyList<string> Errors => Of(BootloaderValidationSeverity.Error);

    public IReadOnlyList<string> Warnings => Of(BootloaderValidationSeverity.Warning);

    private List<string> Of(BootloaderValidationSeverity severity) =>
        Findings.Where(f => f.Severity == severity).Select(f => f.ToString()).ToList();
}
