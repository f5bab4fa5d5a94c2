/*
 * Carries the outcome of one security operation: status and success flag, warning and error
 * counts, an optional compression ratio, a verification flag, text and hex output, produced files,
 * messages and extra notes. The properties are init-only. The two factories fill the common
 * fields, and anything else, such as Metrics, EngineeringInsights or OutputVerified, must be set
 * in an object initializer.
 */
namespace PrivoTro.Models.Security;

public sealed class SecurityOperationResult
{
    public SecurityOperationStatus Status { get; init; }
    public bool Success { get; init; }
    public int WarningCount { get; init; }
    public int ErrorCount { get; init; }
    public double? CompressionRatio { get; init; }
    public bool VerificationPassed { get; init; }
    public string OutputText { get; init; } = string.Empty;
    public string OutputHex { get; init; } = string.Empty;
    public IReadOnlyList<SecurityOutputFile> OutputFiles { get; init; } = Array.Empty<SecurityOutputFile>();
    public IReadOnlyList<ConversionMessage> Messages { get; init; } = Array.Empty<ConversionMessage>();
    public string OutputDirectory { get; init; } = string.Empty;
    public IReadOnlyList<string> EngineeringInsights { get; init; } = Array.Empty<string>();
    public string CalculationMethodology { get; init; } = string.Empty;
    internal EvBinaryTestMetrics? Metrics { get; init; }
    public bool OutputVerified { get; init; }

    /// <summary>
    /// Leaves every output field at its default: empty strings, empty lists and a null ratio.
    /// </summary>
    public static SecurityOperationResult Failed(IReadOnlyList<ConversionMessage> messages, int warningCount = 0, int errorCount = 0) => new()
    {
        Success = false,
        Status = SecurityOperationStatus.Failed,
        Messages = messages,
        WarningCount = warningCount,
        ErrorCount = errorCount
    };

    /// <summary>
    /// Status follows the warning count: a warningCount of 2 gives CompletedWithWarnings and 0
    /// gives Completed. A null files argument becomes an empty array, and ErrorCount stays 0.
    /// </summary>
    public static SecurityOperationResult Successful(
        IReadOnlyList<ConversionMessage> messages,
        string outputDirectory = "",
        string outputText = "",
        string outputHex = "",
        IReadOnlyList<SecurityOutputFile>? files = null,
        int warningCount = 0,
        double? compressionRatio = null,
        bool verificationPassed = false) => new()
    {
        Success = true,
        Status = warningCount > 0 ? SecurityOperationStatus.CompletedWithWarnings : SecurityOperationStatus.Completed,
        Messages = messages,
        OutputDirectory = outputDirectory,
        OutputText = outputText,
        OutputHex = outputHex,
        OutputFiles = files ?? Array.Empty<SecurityOutputFile>(),
        WarningCount = warningCount,
        CompressionRatio = compressionRatio,
        VerificationPassed = verificationPassed
    };
}
