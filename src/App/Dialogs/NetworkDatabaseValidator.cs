/*
 * Checks a NetworkDatabase for defects and returns a list of issues, each either blocking (IsError
 * true) or not. Validate runs three passes in a fixed order (ECU references, then messages, then
 * signals), and all of them append to one shared list, so issues come out grouped by pass. If no
 * pass adds anything, a single note is returned instead, so the list is never empty. ThrowIfErrors
 * then turns the first blocking issue into an exception. Warnings and notes both carry IsError
 * false and differ only in their text.
 */
using PrivoTro.Models;

namespace App.Dialogs;

internal static class NetworkDatabaseValidator
{
    public static IReadOnlyList<ValidationIssue> Validate(NetworkDatabase database)
    {
        List<ValidationIssue> issues = [];
        ArgumentNullException.ThrowIfNull(database);

        // The call order sets the order of issues in the result, ECU findings first.
        AddEcuCoverageIssues(database, issues);
        AddMessageIssues(database, issues);
        AddSignalIssues(database, issues);

        // The inventory notes count as issues, so this note appears only when all three passes
        // added nothing.
        if (issues.Count == 0)
        {
            issues.Add(Note("No blocking defects detected — safe to proceed with code generation."));
        }

        return issues;
    }

    public static void ThrowIfErrors(IReadOnlyList<ValidationIssue> issues)
    {
        // Only the first error's text reaches the exception, and any later errors are dropped.
        // Warnings and notes never throw.
        ValidationIssue? blocking = issues.FirstOrDefault(issue => issue.IsError);
        if (blocking is not null)
        {
            throw new InvalidOperationException(blocking.Message);
        }
    }

    private static void AddEcuCoverageIssues(NetworkDatabase database, List<ValidationIssue> issues)
    {
        // Names are compared ignoring case and blank names are skipped, so "Gateway" and "GATEWAY"
        // count once in the inventory note.
        HashSet<string> knownEcus = database.Ecus
            .Select(ecu => ecu.EcuName)
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        foreach (MessageModel message in database.Messages)
        {
            // A blank transmitter is not flagged. Only a non-blank name missing from the set is,
            // and only as a warning.
            if (!string.IsNullOrWhiteSpace(message.TransmitterEcu) && !knownEcus.Contains(message.TransmitterEcu))
            {
                issues.Add(Warn($"Message '{message.MessageName}' references unknown transmitter ‘{message.TransmitterEcu}’."));
            }
        }

        foreach (SignalModel signal in database.Signals)
        {
            // The receiver field may list several names. Each unknown one gets its own warning, so
            // a name repeated in the field warns once per occurrence.
            foreach (string receiver in ParseReceivers(signal.ReceiverEcu))
            {
                if (!knownEcus.Contains(receiver))
                {
                    issues.Add(Warn($"Signal '{signal.SignalName}' references unknown receiver ‘{receiver}’."));
                }
            }
        }

        if (knownEcus.Count > 0)
        {
            issues.Add(Note($"Network inventory: {knownEcus.Count} known ECU name(s) declared in the database."));
        }
    }

    private static void AddMessageIssues(NetworkDatabase database, List<ValidationIssue> issues)
    {
        foreach (MessageModel message in database.Messages)
        {
            // A zero identifier is the only blocking message defect. A bad DLC and a missing
            // signal mapping are only warnings.
            if (message.CanId == 0)
            {
                issues.Add(Error($"Message '{message.MessageName}' has an empty identifier."));
            }

            if (message.Dlc <= 0)
            {
                issues.Add(Warn($"Message '{message.MessageName}' has invalid DLC ({message.Dlc})."));
            }

            // Names are matched ignoring case, which is the same rule the signal pass uses to find
            // a signal's parent.
            int definedSignals = database.Signals.Count(signal => signal.MessageName.Equals(message.MessageName, StringComparison.OrdinalIgnoreCase));
            if (definedSignals == 0)
            {
                issues.Add(Warn($"Message '{message.MessageName}' has no signals mapped — the output will emit the message without payload semantics."));
            }
        }
    }

    private static void AddSignalIssues(NetworkDatabase database, List<ValidationIssue> issues)
    {
        foreach (SignalModel signal in database.Signals)
        {
            // If two messages share a name, the first one found is the parent.
            MessageModel? parent = database.Messages.FirstOrDefault(message =>
                message.MessageName.Equals(signal.MessageName, StringComparison.OrdinalIgnoreCase));

            if (parent is null)
            {
                issues.Add(Error($"Signal '{signal.SignalName}' points at unknown message '{signal.MessageName}'."));
                // Without a parent there is no DLC to check against, so the geometry checks are
                // skipped.
                continue;
            }

            // Bad geometry also skips the range check below.
            if (signal.StartBit < 0 || signal.BitLength <= 0)
            {
                issues.Add(Error($"Signal '{signal.SignalName}' has invalid bit geometry."));
                continue;
            }

            // For example, StartBit 60 and BitLength 8 use 68 bits, and DLC 8 gives 64 bits, so
            // this is an error. A DLC of zero or less counts as one byte, which is 8 bits.
            int bitsUsed = signal.StartBit + signal.BitLength;
            int bitsAvailable = Math.Max(1, parent.Dlc) * 8;
            if (bitsUsed > bitsAvailable)
            {
                issues.Add(Error($"Signal '{signal.SignalName}' exceeds message ‘{parent.MessageName}’ DLC ({parent.Dlc})."));
            }
        }

        // As with the ECU inventory, no note when there are no signals, so an empty database gets
        // the all-clear note.
        if (database.Signals.Count > 0)
        {
            issues.Add(Note($"Signal inventory: {database.Signals.Count} signal(s) across all messages."));
        }
    }

    /// <summary>
    /// Splits on commas and spaces, trims the parts and drops empty ones, so "BCM, ECM" yields
    /// "BCM" and "ECM". A null or blank input yields nothing.
    /// </summary>
    private static IEnumerable<string> ParseReceivers(string? receivers)
    {
        if (string.IsNullOrWhiteSpace(receivers))
        {
            yield break;
        }

        foreach (string part in receivers.Split([',', ' ']).Select(item => item.Trim()).Where(item => item.Length > 0).ToArray())
        {
            yield return part;
        }
    }

    /// <summary>
    /// The three factories differ only in IsError, so callers can tell errors from the rest, but
    /// not warnings from notes.
    /// </summary>
    private static ValidationIssue Error(string message) => new() { Message = message, IsError = true };

    private static ValidationIssue Warn(string message) => new() { Message = message, IsError = false };

    private static ValidationIssue Note(string message) => new() { Message = message, IsError = false };

    internal sealed class ValidationIssue
    {
        public required string Message { get; init; }

        public bool IsError { get; init; }
    }
}
