/*
 * Turns parser warnings from a CANdb import into one short summary line. A mention of DLC anywhere
 * in the warnings wins and yields the invalid-DLC summary. Otherwise the warnings are tried newest
 * first against known patterns, and when none matches, the joined text itself is flattened and
 * shortened. The format helpers build the final "review messages such as …" sentences.
 */
using System.Text.RegularExpressions;

namespace App.Dbc;

internal static partial class ErrorSummarizer
{
    public static string SummarizeErrors(IReadOnlyList<string> warnings, int inputFileCount)
    {
        // Blank entries are dropped before joining, so a list holding only blank warnings reports
        // the plain success text.
        var combined = string.Join(Environment.NewLine, warnings.Where(item => !string.IsNullOrWhiteSpace(item)));
        if (string.IsNullOrWhiteSpace(combined))
        {
            return $"Imported {inputFileCount} CANdb input file(s). No parser warnings were reported by the migrated parser pipeline.";
        }

        if (combined.Contains("DLC", StringComparison.OrdinalIgnoreCase)
            || combined.Contains("['DLC']", StringComparison.OrdinalIgnoreCase))
        {
            // The message name is taken from a "No module named '…'" fragment in the joined text;
            // without one, the summary names "unknown".
            return BuildLocalizedImportSummary(ExtractDlcWarningMessageName(combined));
        }

        // Walks from the last warning to the first, skips wait-loop notices, and returns the first
        // summary TrySummarize produces.
        foreach (var warning in warnings.Reverse())
        {
            if (string.IsNullOrWhiteSpace(warning) || warning.Contains("single-direction wait-loop", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var summary = TrySummarize(warning);
            if (!string.IsNullOrWhiteSpace(summary))
            {
                return summary;
            }
        }

        return NormalizeWarning(combined);
    }

    /// <summary>
    /// Returns null only for text that mentions "parser" or ".equals" but fits no known pattern,
    /// which lets the caller try an older warning. Example: "Canlib does not contain Foo" gives
    /// "The DBC file contains an unexpected value; review messages such as Foo."
    /// </summary>
    private static string? TrySummarize(string warning)
    {
        var trimmed = warning.Trim();

        if (trimmed.StartsWith("Canlib does not contain ", StringComparison.OrdinalIgnoreCase))
        {
            var name = trimmed["Canlib does not contain ".Length..].Trim();
            return FormatLocalizedDbcSummary(name, string.Empty);
        }

        if (trimmed.StartsWith("FibexParser:", StringComparison.OrdinalIgnoreCase)
            || trimmed.Contains("element_type.equals", StringComparison.OrdinalIgnoreCase))
        {
            return FormatLocalizedDbcSummary("<file>", " (parser returned an empty value)");
        }

        if (trimmed.StartsWith("FibexParser: can't parse the service id ", StringComparison.OrdinalIgnoreCase))
        {
            var id = trimmed["FibexParser: can't parse the service id ".Length..].Trim();
            return FormatLocalizedDbcSummary("<file>", $" ({id})");
        }

        var noModuleMatch = NoModuleNamedRegex().Match(trimmed);
        if (noModuleMatch.Success)
        {
            return FormatLocalizedDbcSummary(noModuleMatch.Groups["name"].Value, string.Empty);
        }

        var dlcMatch = DlcMessageNameRegex().Match(trimmed);
        if (dlcMatch.Success)
        {
            return BuildLocalizedImportSummary(dlcMatch.Groups["name"].Value);
        }

        // For text of the form "… can be a signal … parent: X", the text after the marker becomes
        // the message name.
        var parentMarkerIndex = trimmed.IndexOf("parent:", StringComparison.OrdinalIgnoreCase);
        if (trimmed.IndexOf("can be a signal", StringComparison.OrdinalIgnoreCase) >= 0
            && parentMarkerIndex >= 0)
        {
            return FormatLocalizedDbcSummary(trimmed[(parentMarkerIndex + "parent:".Length)..].Trim(), string.Empty);
        }

        if (!trimmed.Contains("parser", StringComparison.OrdinalIgnoreCase) && !trimmed.Contains(".equals", StringComparison.OrdinalIgnoreCase))
        {
            return NormalizeWarning(trimmed);
        }

        return null;
    }

    /// <summary>
    /// Line breaks become spaces, and repeated "/frame/frame" segments collapse until none remain,
    /// so "/frame/frame/frame" becomes "/frame". Text over 480 characters is cut to 480 and
    /// followed by "...".
    /// </summary>
    private static string NormalizeWarning(string warning)
    {
        var normalized = warning.Replace('\r', ' ').Replace('\n', ' ').Trim();
        while (normalized.Contains("/frame/frame", StringComparison.Ordinal))
        {
            normalized = normalized.Replace("/frame/frame", "/frame");
        }

        return normalized.Length <= 480
            ? normalized
            : normalized[..480] + "...";
    }

    private static string BuildLocalizedImportSummary(string messageName)
    {
        return "Some messages had an invalid DLC and were imported with the target's default size of 8 bytes; review messages such as " + messageName + ".";
    }

    private static string FormatLocalizedDbcSummary(string? messageName, string suffix)
    {
        return FormatLocalizedImportWarning("The DBC file contains an unexpected value", messageName, suffix);
    }

    private static string FormatLocalizedImportWarning(string reason, string? messageName, string? suffix = null)
    {
        return $"{reason}{suffix ?? string.Empty}; review messages{FormatMessageScope(messageName)}.";
    }

    private static string FormatMessageScope(string? messageName)
    {
        return string.IsNullOrWhiteSpace(messageName) || string.Equals(messageName, "<file>", StringComparison.OrdinalIgnoreCase)
            ? string.Empty
            : $" such as {messageName}";
    }

    private static string ExtractDlcWarningMessageName(string warning)
    {
        var match = NoModuleNamedRegex().Match(warning);
        return match.Success ? match.Groups["name"].Value : "unknown";
    }

    /// <summary>
    /// Captures the first run of letters, digits or underscores before "DLC" as the name, and the
    /// first digits after it as the DLC value.
    /// </summary>
    private static readonly Regex DlcMessageNameRegexInstance = new("(?<name>[A-Za-z0-9_]+).*DLC[^0-9]*(?<dlc>\\d+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static Regex DlcMessageNameRegex() => DlcMessageNameRegexInstance;

    /// <summary>
    /// Captures the name between single or double quotes after "No module named".
    /// </summary>
    private static readonly Regex NoModuleNamedRegexInstance = new("No module named ['\"](?<name>[^'\"]+)['\"]", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static Regex NoModuleNamedRegex() => NoModuleNamedRegexInstance;
}
