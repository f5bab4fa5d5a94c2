using PrivoTro.Models;

namespace Configuration;

internal static partial class SignalLayoutHelper
{
    /// <summary>
    /// Checks how a message's multiplexed signals hang together: at most one multiplexer at the top
    /// level, every named multiplexer is a multiplexer signal of the message, and no selector value
    /// stands without a multiplexer.
    /// </summary>
    internal static IEnumerable<string> GetMultiplexerGroupErrors(
        MessageModel message,
        IReadOnlyList<SignalModel> signals)
    {
        List<SignalModel> topLevelMultiplexers = signals
            .Where(static signal => string.IsNullOrWhiteSpace(signal.MultiplexerSignal) && IsMultiplexedSignal(signal))
            .ToList();
        if (topLevelMultiplexers.Count > 1)
        {
            yield return $"Message '{message.MessageName}' has more than one top-level multiplexer: {string.Join(", ", topLevelMultiplexers.Select(static signal => signal.SignalName))}.";
        }

        foreach (SignalModel signal in signals)
        {
            if (!string.IsNullOrWhiteSpace(signal.MultiplexerSignal))
            {
                // Parents are matched by exact name, as ValidateSignalSegment matches them.
                SignalModel? parent = signals.FirstOrDefault(candidate => string.Equals(candidate.SignalName, signal.MultiplexerSignal, StringComparison.Ordinal));
                if (parent is null || !IsMultiplexedSignal(parent))
                {
                    yield return $"Signal '{signal.SignalName}' in message '{message.MessageName}' is multiplexed by '{signal.MultiplexerSignal}', which is no multiplexer signal of the message.";
                }
            }
            else if (IsOrphanedMultiplexedSignal(signal))
            {
                yield return $"Signal '{signal.SignalName}' in message '{message.MessageName}' has a multiplexer value but no multiplexer.";
            }
        }
    }
}
