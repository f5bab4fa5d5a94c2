/*
 * Checks the bit layout of CAN message signals and reports problems as message strings.
 * ValidateMessageSignals is the entry point: it flags non-positive lengths and identifiers too
 * wide for the frame format, then lays signals onto a per-bit owner map through
 * ValidateSignalSegment. A multiplexer signal branches that map once per selector value, so
 * signals under different values may share bits. Signals under one value, or outside any
 * multiplexer, may not share bits. Every check is a lazy iterator, so nothing runs until the
 * caller enumerates the results.
 */
using App.Localization;
using PrivoTro.Models;

namespace Configuration;

internal static partial class SignalLayoutHelper
{
    private const int BitsPerByte = 8;

    /// <summary>
    /// Any ByteOrder other than the two table strings counts as big-endian. The first string is
    /// matched ignoring case and the second is matched exactly.
    /// </summary>
    internal static bool IsBigEndian(SignalModel signal)
    {
        return !signal.ByteOrder.Equals(StringTable.edf(), StringComparison.OrdinalIgnoreCase) &&
               signal.ByteOrder != StringTable.gdp();
    }

    /// <summary>
    /// For big-endian signals, mirrors the bit inside its byte while keeping the byte. For example,
    /// StartBit 13 is in byte 1 at offset 5, so the result is 8 + (7 - 5) = 10.
    /// </summary>
    internal static int GetLinearStartBit(SignalModel signal)
    {
        if (!IsBigEndian(signal))
        {
            return signal.StartBit;
        }

        return ((signal.StartBit / BitsPerByte) * BitsPerByte) + (BitsPerByte - 1 - (signal.StartBit % BitsPerByte));
    }

    /// <summary>
    /// Takes the furthest linear end bit and rounds it up to whole bytes. For example, a linear
    /// start of 10 with 12 bits ends at 22, and (22 + 7) / 8 gives 3. An empty input, or one where
    /// every signal is skipped, gives 0.
    /// </summary>
    internal static int GetMessageByteLength(IEnumerable<SignalModel> signals)
    {
        var maxBit = 0;

        foreach (var signal in signals)
        {
            if (signal.BitLength <= 0 || signal.StartBit < 0)
            {
                continue;
            }

            maxBit = Math.Max(maxBit, GetLinearStartBit(signal) + signal.BitLength);
        }

        if (maxBit <= 0)
        {
            return 0;
        }

        return (maxBit + (BitsPerByte - 1)) / BitsPerByte;
    }

    internal static bool IsMultiplexedSignal(SignalModel signal)
    {
        if (signal.IsMultiplexer)
        {
            return true;
        }

        return IsMuxSelectorName(signal.Multiplexing);
    }

    /// <summary>
    /// Besides the table string, any value longer than two characters that starts with 'm' and ends
    /// with 'M' is treated as a selector name.
    /// </summary>
    internal static bool IsMuxSelectorName(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return false;
        }

        if (value.Equals(StringTable.gli(), StringComparison.Ordinal))
        {
            return true;
        }

        return value.Length > 2 &&
               value[0] == 'm' &&
               value[^1] == 'M';
    }

    /// <summary>
    /// The id list wins when it is non-empty; otherwise the single MultiplexValue is used, and
    /// otherwise the result is empty.
    /// </summary>
    internal static IReadOnlyList<int> GetMultiplexerIds(SignalModel signal)
    {
        if (signal.MultiplexerIds.Count > 0)
        {
            return signal.MultiplexerIds;
        }

        return signal.MultiplexValue.HasValue
            ? [signal.MultiplexValue.Value]
            : Array.Empty<int>();
    }

    internal static IEnumerable<string> ValidateMessageSignals(
        MessageModel message,
        IReadOnlyList<SignalModel> signals)
    {
        foreach (var signal in signals)
        {
            if (signal.BitLength > 0)
            {
                continue;
            }

            yield return $"{StringTable.hyq()}{signal.SignalName}{StringTable.CachedText974()}{signal.BitLength}{StringTable.hyv()}{message.MessageName}{StringTable.dzz()}";
        }

        // Extended formats allow 29 identifier bits and all others allow 11. So with 11 bits, any
        // CanId of 2048 or more is reported.
        var idBits = message.FrameFormat.Equals(StringTable.gmw(), StringComparison.OrdinalIgnoreCase) ||
                     message.FrameFormat.Equals(StringTable.gnu(), StringComparison.OrdinalIgnoreCase)
            ? 29
            : 11;
        if (message.CanId >= (uint)(1 << idBits))
        {
            yield return $"{StringTable.hyw()}{message.CanId.ToString(StringTable.elk())}{StringTable.hyx()}{message.MessageName}{StringTable.hyy()}{idBits}{StringTable.hyz()}";
        }

        // Each slot holds the name of the signal owning that bit, or null. Its size comes from
        // Dlc, not from the signals' extent.
        var messageBits = new string[message.Dlc * BitsPerByte];
        foreach (var line in ValidateSignalSegment(message, signals, messageBits, null, null))
        {
            yield return line;
        }

        foreach (var line in GetMultiplexerGroupErrors(message, signals))
        {
            yield return line;
        }
    }

    /// <summary>
    /// A signal with no parent multiplexer that still has a selector value, carries the table
    /// prefix, and is not itself a multiplexer is kept out of the top-level segment.
    /// </summary>
    private static bool IsOrphanedMultiplexedSignal(SignalModel signal)
    {
        if (string.IsNullOrWhiteSpace(signal.MultiplexerSignal) &&
            signal.MultiplexValue.HasValue &&
            signal.Multiplexing.StartsWith(StringTable.glj(), StringComparison.OrdinalIgnoreCase))
        {
            return !IsMultiplexedSignal(signal);
        }

        return false;
    }

    private static IEnumerable<string> ValidateSignalSegment(
        MessageModel message,
        IReadOnlyList<SignalModel> signals,
        string[] messageBits,
        string? parentMux,
        int? muxValue)
    {
        // Claims go into a copy, so branch claims never reach the caller's array. Only the
        // top-level pass writes back, at the end.
        var segmentBits = (string[])messageBits.Clone();
        var matchingSignals = signals.Where(s =>
        {
            var signalParent = s.MultiplexerSignal;
            if (parentMux == null)
            {
                // Top-level segment: MultiplexerSignal must be null/empty
                if (!string.IsNullOrWhiteSpace(signalParent))
                {
                    return false;
                }

                if (IsOrphanedMultiplexedSignal(s))
                {
                    return false;
                }
            }
            else
            {
                // Child segment: MultiplexerSignal must match the parent
                if (!string.Equals(signalParent, parentMux, StringComparison.Ordinal))
                {
                    return false;
                }
            }

            var values = GetMultiplexerIds(s);
            // At the top level, where muxValue is null, the parent check above leaves only signals
            // with no multiplexer ids.
            var muxMatch = muxValue.HasValue
                ? values.Count > 0 && values.Contains(muxValue.Value)
                : values.Count == 0 || !string.IsNullOrWhiteSpace(s.MultiplexerSignal);
            if (!muxMatch)
            {
                return false;
            }

            return true;
        });

        foreach (var signal in matchingSignals)
        {
            if (!IsMultiplexedSignal(signal))
            {
                foreach (var line in ClaimSignalBits(message, signal, segmentBits))
                {
                    yield return line;
                }

                continue;
            }

            // Branch values come from the ids of the children naming this signal as parent, plus
            // any value-table keys. The HashSet drops duplicates.
            var muxValues = new HashSet<int>();
            foreach (var child in signals)
            {
                if (!string.Equals(child.MultiplexerSignal, signal.SignalName, StringComparison.Ordinal))
                {
                    continue;
                }

                foreach (var id in GetMultiplexerIds(child))
                {
                    muxValues.Add(id);
                }
            }

            if (signal.ValueTable != null)
            {
                foreach (var key in signal.ValueTable.Keys)
                {
                    muxValues.Add(key);
                }
            }

            foreach (var line in ClaimSignalBits(message, signal, segmentBits))
            {
                yield return line;
            }

            // The snapshot is taken after the selector claims its own bits. Each branch then
            // starts from that same state, in ascending value order, and does not see its sibling
            // branches' bits.
            var parentBits = (string[])segmentBits.Clone();
            foreach (var selectorValue in muxValues.OrderBy(static value => value))
            {
                var valueBits = (string[])parentBits.Clone();
                foreach (var line in ValidateSignalSegment(
                    message,
                    signals,
                    valueBits,
                    signal.SignalName,
                    selectorValue))
                {
                    yield return line;
                }
            }
        }

        // Only top-level claims are copied back into messageBits. This happens only after the
        // sequence has been fully enumerated.
        if (parentMux == null)
        {
            for (var i = 0; i < segmentBits.Length; i++)
            {
                if (segmentBits[i] != null)
                {
                    messageBits[i] = segmentBits[i];
                }
            }
        }
    }

    private static IEnumerable<string> ClaimSignalBits(
        MessageModel message,
        SignalModel signal,
        string[] messageBits)
    {
        // An out-of-range bit gives one error and stops, but bits claimed before it stay claimed.
        // An overlap reports the current owner and leaves that owner in place.
        foreach (var bit in EnumerateSignalBits(signal))
        {
            if (bit < 0 || bit >= messageBits.Length)
            {
                yield return $"{StringTable.hyq()}{signal.SignalName}{StringTable.hyr()}{message.MessageName}{StringTable.dzz()}";
                yield break;
            }

            if (messageBits[bit] != null)
            {
                yield return $"{StringTable.hys()}{signal.SignalName}{StringTable.hyt()}{messageBits[bit]}{StringTable.hyu()}{message.MessageName}{StringTable.dzz()}";
                continue;
            }

            messageBits[bit] = signal.SignalName;
        }
    }

    /// <summary>
    /// Little-endian bits rise from StartBit. Big-endian bits count down within a byte, then jump
    /// to the top bit of the next byte. For example, StartBit 9 with length 4 yields 9, 8, 23, 22.
    /// A length of zero or less yields nothing.
    /// </summary>
    private static IEnumerable<int> EnumerateSignalBits(SignalModel signal)
    {
        if (!IsBigEndian(signal))
        {
            for (var bit = signal.StartBit; bit < signal.StartBit + signal.BitLength; bit++)
            {
                yield return bit;
            }

            yield break;
        }

        var currentBit = signal.StartBit;
        for (var i = 0; i < signal.BitLength; i++)
        {
            yield return currentBit;
            currentBit = (currentBit & 0x7) == 0 ? currentBit + 15 : currentBit - 1;
        }
    }
}
