/*
 * Holds a routing table: one RoutingTableRow per route with frame, source, gateway and destination
 * details, plus the routing matrix cells. Rows start with ValidationStatus set to
 * Texts.RoutingValidationStatusValid, and RoutingValidationStatus gives the three outcome levels
 * as an enum.
 */
namespace PrivoTro.Models.Gateway;

public sealed class RoutingTableModel
{
    public string SourceFileName { get; set; } = string.Empty;

    public DateTime GeneratedAtUtc { get; set; } = DateTime.UtcNow;

    public List<RoutingTableRow> Rows { get; } = [];

    public List<RoutingMatrixCell> Matrix { get; } = [];
}

public sealed class RoutingTableRow
{
    /// <summary>
    /// CanIdDecimal and CanIdHex, like FrameId, are separately stored fields, and nothing here
    /// keeps them consistent.
    /// </summary>
    public int CanIdDecimal { get; set; }

    public string CanIdHex { get; set; } = string.Empty;

    public int Dlc { get; set; }

    public bool IsCanFd { get; set; }

    public string FrameFormat { get; set; } = string.Empty;

    public int SharedSignalCount { get; set; }

    public int CycleTime { get; set; }

    /// <summary>
    /// The row has two sets of endpoint fields, the Node and Network ones and the Ecu and Bus ones,
    /// and this class does not copy one into the other.
    /// </summary>
    public string SourceNode { get; set; } = string.Empty;

    public string SourceNetwork { get; set; } = string.Empty;

    public string GatewayNode { get; set; } = string.Empty;

    public string DestinationNode { get; set; } = string.Empty;

    public string DestinationNetwork { get; set; } = string.Empty;

    public string MessageName { get; set; } = string.Empty;

    public string FrameId { get; set; } = string.Empty;

    public string ProtocolType { get; set; } = string.Empty;

    public string RouteClassification { get; set; } = string.Empty;

    public string GatewayEcu { get; set; } = string.Empty;

    public string SourceEcu { get; set; } = string.Empty;

    public string SourceBus { get; set; } = string.Empty;

    public string SourceBusType { get; set; } = string.Empty;

    public string DestinationEcu { get; set; } = string.Empty;

    public string DestinationBus { get; set; } = string.Empty;

    public string DestinationBusType { get; set; } = string.Empty;

    public string InboundMessageName { get; set; } = string.Empty;

    public string OutboundMessageName { get; set; } = string.Empty;

    public string ValidationStatus { get; set; } = Texts.RoutingValidationStatusValid;

    public string ValidationNotes { get; set; } = string.Empty;
}

/// <summary>
/// Valid is the first member and so the enum's default value 0, which means an unset status reads
/// as Valid.
/// </summary>
public enum RoutingValidationStatus
{
    Valid,
    Warning,
    Error
}
