/*
 * Builds a JSON-ready graph of anonymous objects from a network database and writes it as indented
 * JSON. The root holds a baud rate and the messages sorted by name. Signals are grouped once by
 * message name, ignoring case, and that lookup feeds both top-level messages and the children
 * listed for container messages. BuildExportModel is internal, so the model can be built without
 * writing a file; SaveToFile is the path that serializes it.
 */
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Configuration;
using PrivoTro.Models;

namespace Generation;

/// <summary>
/// Exports a network database as an indented JSON model of its messages and signals.
/// </summary>
internal sealed class NetworkDatabaseExporter : IDatabaseExporter
{
    /// <summary>
    /// Shared across calls; with no naming policy set, JSON property names are exactly the
    /// anonymous-type member names below.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    /// <summary>
    /// Writes the export model of the database to a JSON file.
    /// </summary>
    /// <param name="database">Source model.</param>
    /// <param name="outputJsonPath">Target JSON file path.</param>
    public void SaveToFile(NetworkDatabase database, string outputJsonPath)
    {
        ArgumentNullException.ThrowIfNull(database);
        ArgumentException.ThrowIfNullOrWhiteSpace(outputJsonPath);

        var payload = BuildExportModel(database);
        // A bare file name has no directory part, so nothing is created and the file is written
        // relative to the current directory.
        var folder = Path.GetDirectoryName(outputJsonPath);
        if (!string.IsNullOrWhiteSpace(folder))
        {
            Directory.CreateDirectory(folder);
        }

        // WriteAllText replaces any existing file at the path.
        File.WriteAllText(outputJsonPath, JsonSerializer.Serialize(payload, JsonOptions));
    }

    internal static object BuildExportModel(NetworkDatabase database)
    {
        // Grouping and the dictionary use the same case-insensitive comparer, so keys stay unique
        // and a signal tagged "ENGINE" attaches to message "Engine".
        var signalsByMessage = database.Signals
            .GroupBy(x => x.MessageName, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(x => x.Key, x => x.ToList(), StringComparer.OrdinalIgnoreCase);

        var messages = database.Messages
            .OrderBy(x => x.MessageName, StringComparer.OrdinalIgnoreCase)
            .Select(message =>
            {
                // A message with no signals gets an empty list, which serializes as [].
                if (!signalsByMessage.TryGetValue(message.MessageName, out var signals))
                {
                    signals = [];
                }

                // isExtendedId is true for frame format "extended" or "extendedFd". cycleTimeMs is
                // null unless positive. Signals are ordered by start bit, then by name. muxIds
                // uses MultiplexerIds when it has entries, otherwise the single MultiplexValue,
                // otherwise an empty array. byteOrder is "intel" for "littleEndian" or "@", and
                // "motorola" for everything else. NaN or infinite limits become null, because
                // System.Text.Json rejects them by default. Blank units and empty value tables
                // become null.
                return new
                {
                    messageName = message.MessageName,
                    canId = message.CanId,
                    dlc = message.Dlc,
                    isExtendedId = message.FrameFormat.Equals("extended", StringComparison.OrdinalIgnoreCase) || message.FrameFormat.Equals("extendedFd", StringComparison.OrdinalIgnoreCase),
                    isCanFd = message.IsCanFd,
                    isContainer = message.IsContainer,
                    busType = ResolveBusType(message),
                    unusedBitPattern = message.UnusedBitPattern,
                    cycleTimeMs = message.CycleTime > 0 ? message.CycleTime : (int?)null,
                    contained = BuildContainedMessages(database, message, signalsByMessage),
                    signals = signals
                        .OrderBy(x => x.StartBit)
                        .ThenBy(x => x.SignalName, StringComparer.OrdinalIgnoreCase)
                        .Select(signal => new
                        {
                            name = signal.SignalName,
                            startBit = signal.StartBit,
                            bitLength = signal.BitLength,
                            isSigned = signal.IsSigned,
                            isFloat = signal.ValueType is 1 or 2,
                            isMux = signal.IsMultiplexer,
                            muxSignal = signal.MultiplexerSignal,
                            muxIds = signal.MultiplexerIds.Count > 0 ? signal.MultiplexerIds.ToArray() : signal.MultiplexValue.HasValue ? [signal.MultiplexValue.Value] : Array.Empty<int>(),
                            byteOrder = signal.ByteOrder.Equals("littleEndian", StringComparison.OrdinalIgnoreCase) || signal.ByteOrder == "@" ? "intel" : "motorola",
                            factor = signal.Factor,
                            offset = signal.Offset,
                            min = signal.Minimum is { } minimum && IsFiniteValue(minimum) ? minimum : (double?)null,
                            max = signal.Maximum is { } maximum && IsFiniteValue(maximum) ? maximum : (double?)null,
                            unit = string.IsNullOrWhiteSpace(signal.Unit) ? null : signal.Unit,
                            valueTable = signal.ValueTable is { Count: > 0 }
                                ? signal.ValueTable.ToDictionary(k => k.Key.ToString(), v => v.Value)
                                : null
                        }).ToList()
                };
            })
            .ToList();

        return new
        {
            baudRate = ParseBaudRate(database),
            messages
        };
    }

    /// <summary>
    /// BusSpeed must parse as an invariant-culture unsigned integer; a missing attribute, or a
    /// value such as "500k" or "-1", falls through.
    /// </summary>
    private static uint ParseBaudRate(NetworkDatabase database)
    {
        if (database.Network.Attributes.TryGetValue("BusSpeed", out var speed) &&
            uint.TryParse(speed, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed))
        {
            return parsed;
        }

        // uint.MaxValue marks an absent or unreadable speed, so the JSON carries 4294967295.
        return uint.MaxValue;
    }

    private static string ResolveBusType(MessageModel message)
    {
        if (message.Attributes.TryGetValue("BusType", out var busType) && !string.IsNullOrWhiteSpace(busType))
        {
            // Any BusType other than flexray or ethernet, with case ignored, maps to "CAN"; flexray
            // and ethernet are exported as "flexray" and "ethernet".
            if (!busType.Equals("flexray", StringComparison.OrdinalIgnoreCase) &&
                !busType.Equals("ethernet", StringComparison.OrdinalIgnoreCase))
            {
                return "CAN";
            }

            return busType.ToLowerInvariant();
        }

        // A missing or blank BusType attribute also yields "CAN".
        return "CAN";
    }

    private static List<object>? BuildContainedMessages(
        NetworkDatabase database,
        MessageModel message,
        IReadOnlyDictionary<string, List<SignalModel>> signalsByMessage)
    {
        // Non-container messages, and containers without a usable ContainedMessages attribute,
        // serialize "contained" as null.
        if (!message.IsContainer)
        {
            return null;
        }

        if (!message.Attributes.TryGetValue("ContainedMessages", out var rawContained) || string.IsNullOrWhiteSpace(rawContained))
        {
            return null;
        }

        // A value like "A, B,,C " yields A, B and C, because entries are trimmed and empty ones
        // are dropped.
        var containedRefs = rawContained
            .Split(',').Select(item => item.Trim()).Where(item => item.Length > 0).ToArray();

        var contained = new List<object>();
        foreach (var entry in containedRefs)
        {
            // Child lookup is exact and case-sensitive, unlike the signal grouping; names with no
            // matching message are skipped, and the first match wins if names repeat.
            var child = database.Messages.FirstOrDefault(m => m.MessageName.Equals(entry, StringComparison.Ordinal));
            if (child is null)
            {
                continue;
            }

            if (!signalsByMessage.TryGetValue(child.MessageName, out var childSignals))
            {
                childSignals = [];
            }

            // Child signals keep their database order and carry no value table; every other signal
            // field is derived as for top-level messages.
            contained.Add(new
            {
                name = child.MessageName,
                canId = child.CanId,
                dlc = child.Dlc,
                signals = childSignals
                    .Select(signal => new
                    {
                        name = signal.SignalName,
                        startBit = signal.StartBit,
                        bitLength = signal.BitLength,
                        isSigned = signal.IsSigned,
                        isFloat = signal.ValueType is 1 or 2,
                        isMux = signal.IsMultiplexer,
                        muxSignal = signal.MultiplexerSignal,
                        muxIds = signal.MultiplexerIds.Count > 0 ? signal.MultiplexerIds.ToArray() : signal.MultiplexValue.HasValue ? [signal.MultiplexValue.Value] : Array.Empty<int>(),
                        byteOrder = signal.ByteOrder.Equals("littleEndian", StringComparison.OrdinalIgnoreCase) || signal.ByteOrder == "@" ? "intel" : "motorola",
                        factor = signal.Factor,
                        offset = signal.Offset,
                        min = signal.Minimum is { } minimum && IsFiniteValue(minimum) ? minimum : (double?)null,
                        max = signal.Maximum is { } maximum && IsFiniteValue(maximum) ? maximum : (double?)null,
                        unit = string.IsNullOrWhiteSpace(signal.Unit) ? null : signal.Unit
                    }).ToList()
            });
        }

        // When no listed name resolves to a message, null is returned instead of an empty list.
        return contained.Count > 0 ? contained : null;
    }

    private static bool IsFiniteValue(double value)
    {
        // Rejects NaN and both infinities.
        return !double.IsNaN(value) && !double.IsInfinity(value);
    }
}
