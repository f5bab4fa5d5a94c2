/*
 * Makes an independent copy of a NetworkDatabase and restores one from it. FromDatabase copies
 * every model list, dictionary and nested model into a snapshot, and ToDatabase copies them back
 * out, so the two sides share no model collections. The private Clone helpers serve both
 * directions: they copy scalar fields by assignment and collections entry by entry. Preservation
 * data is copied through its own Clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivoTro.Models;

namespace PrivoTro.Conversion;

/// <summary>
/// Independent, deep copy of a parsed network database.
/// </summary>
internal sealed class NetworkDatabaseSnapshot
{
    public string SourceFilePath { get; set; } = string.Empty;

    public NetworkModel Network { get; set; } = new();

    public Dictionary<string, string> MappingParameters { get; set; }
        = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public List<EcuModel> Ecus { get; set; } = new();

    public List<MessageModel> Messages { get; set; } = new();

    public List<SignalModel> Signals { get; set; } = new();

    public DbcPreservation? DbcPreservation { get; set; }

    public ArxmlPreservation? ArxmlPreservation { get; set; }

    public static NetworkDatabaseSnapshot FromDatabase(NetworkDatabase source)
    {
        // The mapping dictionary is rebuilt with a case-insensitive comparer. If the source holds
        // two keys that differ only by case, such as "Mode" and "MODE", this constructor throws
        // ArgumentException.
        NetworkDatabaseSnapshot target = new()
        {
            SourceFilePath = source.SourceFilePath,
            DbcPreservation = source.DbcPreservation?.Clone(),
            ArxmlPreservation = source.ArxmlPreservation?.Clone(),
            Network = CloneNetwork(source.Network),
            MappingParameters = new Dictionary<string, string>(
                source.MappingParameters,
                StringComparer.OrdinalIgnoreCase)
        };

        // Each model is cloned on its own, with no reference fix-up across lists. Links between
        // signals, messages and ECUs survive only as the copied field values.
        target.Ecus = source.Ecus.Select(CloneEcu).ToList();
        target.Messages = source.Messages.Select(CloneMessage).ToList();
        target.Signals = source.Signals.Select(CloneSignal).ToList();

        return target;
    }

    /// <summary>
    /// Builds a fresh database on every call, so the snapshot stays reusable: two calls give two
    /// databases that share no model lists.
    /// </summary>
    public NetworkDatabase ToDatabase()
    {
        NetworkDatabase target = new()
        {
            SourceFilePath = SourceFilePath,
            DbcPreservation = DbcPreservation?.Clone(),
            ArxmlPreservation = ArxmlPreservation?.Clone(),
            Network = CloneNetwork(Network)
        };

        // Keys are written through the indexer rather than a constructor, so a key that is
        // duplicate under the target's comparer overwrites the earlier one instead of throwing.
        foreach (KeyValuePair<string, string> parameter in MappingParameters)
        {
            target.MappingParameters[parameter.Key] = parameter.Value;
        }

        target.Ecus.AddRange(Ecus.Select(CloneEcu));
        target.Messages.AddRange(Messages.Select(CloneMessage));
        target.Signals.AddRange(Signals.Select(CloneSignal));

        return target;
    }

    private static NetworkModel CloneNetwork(NetworkModel source)
    {
        NetworkModel target = new()
        {
            NetworkName = source.NetworkName,
            BusType = source.BusType,
            NominalBaudrate = source.NominalBaudrate,
            DataBaudrate = source.DataBaudrate,
            ChannelName = source.ChannelName
        };

        // Attributes and enum label lists are filled into the collections the new model already
        // holds, not assigned. The copy therefore keeps its own instances.
        foreach (KeyValuePair<string, string> attribute in source.Attributes)
        {
            target.Attributes[attribute.Key] = attribute.Value;
        }

        target.VFrameFormatEnumLabels.AddRange(source.VFrameFormatEnumLabels);
        target.GenMsgSendTypeEnumLabels.AddRange(source.GenMsgSendTypeEnumLabels);
        return target;
    }

    private static EcuModel CloneEcu(EcuModel source)
    {
        EcuModel target = new()
        {
            EcuName = source.EcuName,
            Description = source.Description,
            IncludeInGeneration = source.IncludeInGeneration
        };

        foreach (KeyValuePair<string, string> attribute in source.Attributes)
        {
            target.Attributes[attribute.Key] = attribute.Value;
        }

        return target;
    }

    private static MessageModel CloneMessage(MessageModel source)
    {
        // Scalars and strings are copied by assignment. The frame-line list is copied only when
        // present, so a null list stays null rather than becoming empty.
        MessageModel target = new()
        {
            MessageName = source.MessageName,
            CanId = source.CanId,
            DbcRawMessageId = source.DbcRawMessageId,
            VerbatimFrameLines = source.VerbatimFrameLines?.ToList(),
            FrameFormat = source.FrameFormat,
            Dlc = source.Dlc,
            IsCanFd = source.IsCanFd,
            TransmitterEcu = source.TransmitterEcu,
            CycleTime = source.CycleTime,
            SendType = source.SendType,
            GenMsgSendTypeIndex = source.GenMsgSendTypeIndex,
            Description = source.Description,
            IncludeInGeneration = source.IncludeInGeneration,
            IsContainer = source.IsContainer,
            UnusedBitPattern = source.UnusedBitPattern
        };

        target.AdditionalSenders.AddRange(source.AdditionalSenders);
        foreach (KeyValuePair<string, string> attribute in source.Attributes)
        {
            target.Attributes[attribute.Key] = attribute.Value;
        }

        return target;
    }

    private static SignalModel CloneSignal(SignalModel source)
    {
        // The value table follows the same rule: null stays null. Otherwise its entries go into a
        // new dictionary, so edits to the copy leave the source table untouched.
        SignalModel target = new()
        {
            SignalName = source.SignalName,
            MessageName = source.MessageName,
            StartBit = source.StartBit,
            BitLength = source.BitLength,
            ByteOrder = source.ByteOrder,
            IsSigned = source.IsSigned,
            Factor = source.Factor,
            Offset = source.Offset,
            Minimum = source.Minimum,
            Maximum = source.Maximum,
            Unit = source.Unit,
            InitialValue = source.InitialValue,
            ReceiverEcu = source.ReceiverEcu,
            Description = source.Description,
            Multiplexing = source.Multiplexing,
            MultiplexValue = source.MultiplexValue,
            ValueType = source.ValueType,
            IsMultiplexer = source.IsMultiplexer,
            MultiplexerSignal = source.MultiplexerSignal,
            ValueTable = source.ValueTable == null
                ? null
                : new Dictionary<int, string>(source.ValueTable)
        };

        // Multiplexer ids are appended to the new signal's list, keeping their order and any
        // duplicates.
        target.MultiplexerIds.AddRange(source.MultiplexerIds);
        foreach (KeyValuePair<string, string> attribute in source.Attributes)
        {
            target.Attributes[attribute.Key] = attribute.Value;
        }

        return target;
    }
}
