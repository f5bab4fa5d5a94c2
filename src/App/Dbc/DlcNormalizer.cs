/*
 * Corrects the data length (DLC, here a byte count) of each message whose frame format is not
 * "Standard", and records each change as a ConversionMessage. For each message it compares the
 * declared length with the byte length its signals need and repairs zero, negative and above-64
 * values. It marks messages as CAN FD when the network or the length requires it, and rounds CAN
 * FD lengths up to a length CAN FD allows. The message models are changed in place; the returned
 * list only records what was done.
 */
using Configuration;
using PrivoTro.Models;

namespace App.Dbc;

internal static class DlcNormalizer
{
    /// <summary>
    /// Byte counts for CAN FD DLC codes 0 to 15, in ascending order; RoundUpToValidDlc relies on
    /// that order to pick the smallest length that fits.
    /// </summary>
    private static readonly int[] CanFdDataLengthCodeLengths = [0, 1, 2, 3, 4, 5, 6, 7, 8, 12, 16, 20, 24, 32, 48, 64];

    public static IReadOnlyList<ConversionMessage> NormalizeMessages(NetworkDatabase database)
    {
        ArgumentNullException.ThrowIfNull(database, nameof(database));

        var messages = new List<ConversionMessage>();
        var isCanFdNetwork = IsCanFdNetwork(database);

        foreach (var message in database.Messages)
        {
            // Messages in "Standard" format keep their DLC untouched and produce no entries.
            if (IsStandardMessage(message))
            {
                continue;
            }

            // The declared value is kept for the warning texts and for the above-64 check, since
            // the zero-length repair overwrites Dlc.
            var originalDlc = message.Dlc;
            var signalByteLength = RequiredDlc(database, message);

            if (message.Dlc <= 0)
            {
                // Example: DLC 0 with signals needing 6 bytes becomes 6; with no signal length it
                // becomes 8.
                message.Dlc = signalByteLength > 0 ? signalByteLength : 8;
                messages.Add(new ConversionMessage(
                    ConversionMessageLevel.Warning,
                    $"{message.MessageName} had DLC {originalDlc} during DBC normalization; using {message.Dlc} byte(s) and {(signalByteLength > 0 ? "signal-derived" : "target-applied")} DLC generation."));
            }

            // No CAN FD frame holds more than 64 bytes. A signal length of 1 to 64 replaces such a
            // value; otherwise the message is excluded from generation and skips the remaining
            // steps.
            if (originalDlc > 64)
            {
                if (signalByteLength > 0 && signalByteLength <= 64)
                {
                    message.Dlc = signalByteLength;
                    messages.Add(new ConversionMessage(
                        ConversionMessageLevel.Warning,
                        $"{message.MessageName} had invalid DLC {originalDlc}; using {message.Dlc} byte(s) from the CAN FD signals and continuing with DLC generation."));
                }
                else
                {
                    // Signals needing more than 64 bytes cap the DLC at 64 and mark the message
                    // CAN FD.
                    if (signalByteLength > 64)
                    {
                        message.IncludeInGeneration = false;
                        message.Dlc = 64;
                        message.IsCanFd = true;
                        messages.Add(new ConversionMessage(
                            ConversionMessageLevel.Warning,
                            $"{message.MessageName} had invalid DLC {originalDlc}, but DBC signals require {signalByteLength} bytes; skipping DLC generation for this message."));
                        continue;
                    }

                    message.IncludeInGeneration = false;
                    message.Dlc = 8;
                    messages.Add(new ConversionMessage(
                        ConversionMessageLevel.Warning,
                        $"{message.MessageName} had invalid DLC {originalDlc}. No usable CAN FD length could be inferred, so skipping DLC generation for this message."));
                    continue;
                }
            }

            // A classic message longer than 8 bytes on a CAN FD network is reclassified, so the
            // CAN FD rounding just below applies to it.
            if (message.Dlc > 8 && !message.IsCanFd && isCanFdNetwork)
            {
                message.IsCanFd = true;
                messages.Add(new ConversionMessage(
                    ConversionMessageLevel.Warning,
                    $"{message.MessageName} had DLC {message.Dlc}, but the DBC network is CAN FD; marking this message as CAN FD during DBC normalization."));
            }

            if (message.IsCanFd)
            {
                // Example: DLC 10 with signals needing 14 bytes rounds to 16.
                var normalizedDlc = RoundUpToValidDlc(Math.Max(message.Dlc, signalByteLength));
                if (normalizedDlc != message.Dlc)
                {
                    messages.Add(new ConversionMessage(
                        ConversionMessageLevel.Warning,
                        $"{message.MessageName} had CAN FD DLC {message.Dlc}; rounding to valid CAN FD data length {normalizedDlc} byte(s)."));
                    message.Dlc = normalizedDlc;
                }
            }
            else if (message.Dlc > 8 && isCanFdNetwork)
            {
                message.IsCanFd = true;
                var normalizedDlc = RoundUpToValidDlc(Math.Max(message.Dlc, signalByteLength));
                if (normalizedDlc != message.Dlc)
                {
                    messages.Add(new ConversionMessage(
                        ConversionMessageLevel.Warning,
                        $"{message.MessageName} had CAN FD DLC {message.Dlc}; rounding to valid CAN FD data length {normalizedDlc} byte(s)."));
                }

                message.Dlc = normalizedDlc;
                messages.Add(new ConversionMessage(
                    ConversionMessageLevel.Warning,
                    $"{message.MessageName} has a DLC above 8 bytes; marking this message as CAN FD during DBC normalization."));
            }

            // Final check against the signal layout. On a CAN FD network, or when the signals need
            // more than 8 bytes, the message becomes CAN FD with a rounded length. Otherwise the
            // declared length stays and only a Message-level note is added, for example on a
            // classic network with DLC 4 and signals needing 6 bytes.
            signalByteLength = RequiredDlc(database, message);
            if (signalByteLength > message.Dlc)
            {
                if (isCanFdNetwork || signalByteLength > 8)
                {
                    message.IsCanFd = true;
                    var normalizedDlc = RoundUpToValidDlc(signalByteLength);
                    messages.Add(new ConversionMessage(
                        ConversionMessageLevel.Warning,
                        $"{message.MessageName} has signal byte length {signalByteLength}, but declared DLC {message.Dlc}; marking this message as CAN FD and using data length {normalizedDlc} to contain all signals."));
                    message.Dlc = normalizedDlc;
                }
                else
                {
                    messages.Add(new ConversionMessage(
                        ConversionMessageLevel.Message,
                        $"{message.MessageName} has signal byte length {signalByteLength}, but declared DLC {message.Dlc}; target generation will keep the declared message length and may not include signals beyond it."));
                }
            }
        }

        return messages;
    }

    /// <summary>
    /// Byte length needed by the signals whose MessageName matches this message case-insensitively,
    /// as computed by SignalLayoutHelper.
    /// </summary>
    internal static int RequiredDlc(NetworkDatabase database, MessageModel message)
    {
        return SignalLayoutHelper.GetMessageByteLength(database.Signals
            .Where(signal => signal.MessageName.Equals(message.MessageName, StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// Zero or negative maps to 8, and 1 to 8 are returned unchanged. Larger values round up to the
    /// next CAN FD length (13 gives 16, 33 gives 48), and anything above 64 gives 64.
    /// </summary>
    internal static int RoundUpToValidDlc(int value)
    {
        if (value <= 0)
        {
            return 8;
        }

        if (value <= 8)
        {
            return value;
        }

        foreach (var length in CanFdDataLengthCodeLengths)
        {
            if (length >= value)
            {
                return length;
            }
        }

        return 64;
    }

    /// <summary>
    /// The network counts as CAN FD when its bus type contains "FD" in any case or a data-phase
    /// baud rate is set.
    /// </summary>
    private static bool IsCanFdNetwork(NetworkDatabase database)
    {
        return database.Network.BusType.Contains("FD", StringComparison.OrdinalIgnoreCase)
               || database.Network.DataBaudrate > 0;
    }

    private static bool IsStandardMessage(MessageModel message)
    {
        return message.FrameFormat.Equals("Standard", StringComparison.OrdinalIgnoreCase);
    }
}
