/*
 * Formats a report from the three inputs, then looks for expected text in it: a success marker,
 * the file count, the elapsed time, an insights marker and a verification marker, each checked
 * only when that outcome applies. Each missing item adds one issue message.
 */
using System.Globalization;
using App.Dialogs;
using App.Localization;

namespace Configuration;

/// <summary>Checks that a formatted report reflects the recorded engineering outcomes.</summary>
internal static class ReportValidator
{
    public static ValidationResult CheckReport(
        NetworkContext result,
        GenerationPlan options,
        CodeGenerationResult runtimeContext)
    {
        // Null arguments throw before any report is built.
        ArgumentNullException.ThrowIfNull(result, StringTable.dst());
        ArgumentNullException.ThrowIfNull(options, StringTable.dsu());
        ArgumentNullException.ThrowIfNull(runtimeContext, StringTable.dsv());

        List<string> issues = new List<string>();
        string report = ReportFormatter.yf(result, options, runtimeContext);

        if (runtimeContext.Success && !report.Contains(StringTable.dto(), StringComparison.OrdinalIgnoreCase))
        {
            issues.Add(StringTable.fqu());
        }

        if (runtimeContext.Metrics is not null)
        {
            // Ordinal substring match, so a count of 12 passes if "12" appears anywhere, even
            // inside another number.
            if (!report.Contains(runtimeContext.Metrics.GeneratedFileCount.ToString(), StringComparison.Ordinal))
            {
                issues.Add(StringTable.fqv());
            }

            // Zero elapsed time is skipped, and the time is formatted with the invariant culture.
            if (runtimeContext.Metrics.ElapsedMs > 0
                && !report.Contains(runtimeContext.Metrics.ElapsedMs.ToString(StringTable.dtu(), CultureInfo.InvariantCulture), StringComparison.Ordinal))
            {
                issues.Add(StringTable.fqw());
            }
        }

        if (runtimeContext.EngineeringInsights.Count > 0
            && !report.Contains(StringTable.duh(), StringComparison.Ordinal))
        {
            issues.Add(StringTable.fqx());
        }

        if (runtimeContext.OutputVerified
            && !report.Contains(StringTable.fqy(), StringComparison.OrdinalIgnoreCase))
        {
            issues.Add(StringTable.fqz());
        }

        // Passed is true exactly when Issues is empty.
        return new ValidationResult(issues.Count == 0, issues);
    }

    internal sealed record ValidationResult(bool Passed, IReadOnlyList<string> Issues);
}
