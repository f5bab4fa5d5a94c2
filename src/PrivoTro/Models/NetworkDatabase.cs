namespace PrivoTro.Models;

/// <summary>
/// A parsed network database: the network, its ECUs, messages and signals, and what the source
/// format needs to be written back unchanged.
/// </summary>
public sealed class NetworkDatabase
{
    public string SourceFilePath { get; set; } = string.Empty;

    public NetworkModel Network { get; set; } = new();

    public Dictionary<string, string> MappingParameters { get; } = new(StringComparer.OrdinalIgnoreCase);

    public List<EcuModel> Ecus { get; } = new();

    public List<MessageModel> Messages { get; } = new();

    public List<SignalModel> Signals { get; } = new();

    public DbcPreservation? DbcPreservation { get; set; }

    public ArxmlPreservation? ArxmlPreservation { get; set; }
}

public sealed class NetworkModel
{
    public string NetworkName { get; set; } = string.Empty;

    public string BusType { get; set; } = "CAN";

    public int NominalBaudrate { get; set; }

    /// <summary>The CAN FD data-phase rate; zero on a classic network.</summary>
    public int DataBaudrate { get; set; }

    public string ChannelName { get; set; } = string.Empty;

    public Dictionary<string, string> Attributes { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The VFrameFormat labels in their definition order, so an index reads back as its label.</summary>
    public List<string> VFrameFormatEnumLabels { get; } = new();

    public List<string> GenMsgSendTypeEnumLabels { get; } = new();
}

public sealed class EcuModel
{
    public string EcuName { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public bool IncludeInGeneration { get; set; } = true;

    public Dictionary<string, string> Attributes { get; } = new(StringComparer.OrdinalIgnoreCase);
}

public sealed class MessageModel
{
    public string MessageName { get; set; } = string.Empty;

    /// <summary>The identifier without the extended-frame flag bit.</summary>
    public uint CanId { get; set; }

    /// <summary>The identifier exactly as the DBC file wrote it, flag bit included.</summary>
    public uint? DbcRawMessageId { get; set; }

    /// <summary>Imported lines that stand for this frame and its signals when it is written back.</summary>
    public List<string>? VerbatimFrameLines { get; set; }

    public string FrameFormat { get; set; } = "Standard";

    public int Dlc { get; set; }

    public bool IsCanFd { get; set; }

    public string TransmitterEcu { get; set; } = string.Empty;

    /// <summary>Cycle time in milliseconds; zero when the message is not cyclic.</summary>
    public int CycleTime { get; set; }

    public string SendType { get; set; } = string.Empty;

    public int? GenMsgSendTypeIndex { get; set; }

    public string Description { get; set; } = string.Empty;

    public bool IncludeInGeneration { get; set; } = true;

    public bool IsContainer { get; set; }

    public int UnusedBitPattern { get; set; }

    public List<string> AdditionalSenders { get; } = new();

    public Dictionary<string, string> Attributes { get; } = new(StringComparer.OrdinalIgnoreCase);
}

public sealed class SignalModel
{
    public string SignalName { get; set; } = string.Empty;

    public string MessageName { get; set; } = string.Empty;

    public int StartBit { get; set; }

    public int BitLength { get; set; }

    public string ByteOrder { get; set; } = string.Empty;

    public bool IsSigned { get; set; }

    public double Factor { get; set; } = 1;

    public double Offset { get; set; }

    public double? Minimum { get; set; }

    public double? Maximum { get; set; }

    public string Unit { get; set; } = string.Empty;

    public double InitialValue { get; set; }

    /// <summary>Receiving ECUs, comma-separated.</summary>
    public string ReceiverEcu { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    /// <summary>The multiplex indicator as written in the file: empty, the multiplexor, or a multiplexed value.</summary>
    public string Multiplexing { get; set; } = string.Empty;

    public int? MultiplexValue { get; set; }

    /// <summary>The DBC value type: 0 integer, 1 IEEE float, 2 IEEE double.</summary>
    public int ValueType { get; set; }

    public bool IsMultiplexer { get; set; }

    /// <summary>The multiplexor this signal depends on, when it is multiplexed.</summary>
    public string? MultiplexerSignal { get; set; }

    public Dictionary<int, string>? ValueTable { get; set; }

    /// <summary>The multiplexor values this signal appears under, when there are several.</summary>
    public List<int> MultiplexerIds { get; } = new();

    public Dictionary<string, string> Attributes { get; } = new(StringComparer.OrdinalIgnoreCase);
}
