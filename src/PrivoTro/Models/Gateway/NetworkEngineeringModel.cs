/*
 * Holds a network engineering report: a health summary plus rows for gateway candidates, bus
 * utilization, load estimates, communication and connectivity matrices, traces, duplicate frames,
 * messages without receivers and orphan messages. The model owns one NetworkHealthSummary created
 * with it, and its lists are get-only, so builders fill them in place. Nothing here computes the
 * summary counts from the lists; they are independent values the producer has to keep in step.
 */
namespace PrivoTro.Models.Gateway;

public sealed class NetworkEngineeringModel
{
    public string SourceFileName { get; set; } = string.Empty;

    public string DomainProfile { get; set; } = Texts.NetworkDomainProfileAutomotive;

    public DateTime GeneratedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Get-only and created with the model, so it is never null, and callers set the summary's
    /// fields rather than replacing the object.
    /// </summary>
    public NetworkHealthSummary Health { get; } = new();

    public List<GatewayCandidateRow> GatewayCandidates { get; } = [];

    public List<BusUtilizationRow> BusUtilization { get; } = [];

    public List<NetworkLoadEstimateRow> NetworkLoadEstimates { get; } = [];

    public List<CommunicationMatrixRow> CommunicationMatrix { get; } = [];

    public List<EcuConnectivityRow> EcuConnectivityMatrix { get; } = [];

    public List<CommunicationTraceRow> CommunicationTraces { get; } = [];

    public List<DuplicateMessageRow> DuplicateMessages { get; } = [];

    public List<MissingReceiverRow> MissingReceivers { get; } = [];

    public List<OrphanMessageRow> OrphanMessages { get; } = [];
}

/// <summary>
/// Counts default to 0, the load percentages to 0.0 and HealthStatus to
/// Texts.NetworkHealthStatusHealthy. An unpopulated summary therefore reads as healthy with nothing
/// in it.
/// </summary>
public sealed class NetworkHealthSummary
{
    public int NetworkCount { get; set; }

    public int NodeCount { get; set; }

    public int GatewayCount { get; set; }

    public int GatewayCandidateCount { get; set; }

    public int MultiNetworkNodeCount { get; set; }

    public int MessageCount { get; set; }

    public int SignalCount { get; set; }

    public int RoutingEntryCount { get; set; }

    public int CrossNetworkPathCount { get; set; }

    public int DuplicateMessageCount { get; set; }

    public int OrphanMessageCount { get; set; }

    public int MissingReceiverCount { get; set; }

    public double AverageBusLoadPercent { get; set; }

    public double PeakBusLoadPercent { get; set; }

    public string HealthStatus { get; set; } = Texts.NetworkHealthStatusHealthy;

    public string SummaryNotes { get; set; } = string.Empty;
}

public sealed class GatewayCandidateRow
{
    public string NodeName { get; set; } = string.Empty;

    public int InboundMessages { get; set; }

    public int OutboundMessages { get; set; }

    /// <summary>
    /// A double with no range enforced here. IsConfirmedGateway is a separate flag, so a row
    /// carries a score whether or not the gateway is confirmed.
    /// </summary>
    public double ConfidenceScore { get; set; }

    public bool IsConfirmedGateway { get; set; }

    public string CandidateReason { get; set; } = string.Empty;

    public string ConnectedNetworks { get; set; } = string.Empty;
}

public sealed class BusUtilizationRow
{
    public string NetworkName { get; set; } = string.Empty;

    public string ProtocolType { get; set; } = string.Empty;

    public int MessageCount { get; set; }

    public int NodeCount { get; set; }

    public double EstimatedLoadPercent { get; set; }

    public double RoutedTrafficPercent { get; set; }

    /// <summary>
    /// An integer bitrate, and nothing in this class ties EstimatedLoadPercent to it.
    /// </summary>
    public int NominalBitrate { get; set; }
}

public sealed class NetworkLoadEstimateRow
{
    public string NetworkName { get; set; } = string.Empty;

    public string ProtocolType { get; set; } = string.Empty;

    public int PeriodicMessages { get; set; }

    public int EventMessages { get; set; }

    public double EstimatedBandwidthKbps { get; set; }

    public double EstimatedLoadPercent { get; set; }

    /// <summary>
    /// Free text set alongside EstimatedLoadPercent; this class does not derive it from the
    /// percentage.
    /// </summary>
    public string LoadClassification { get; set; } = string.Empty;
}

public sealed class CommunicationMatrixRow
{
    public string SourceNode { get; set; } = string.Empty;

    public string DestinationNode { get; set; } = string.Empty;

    public string SourceNetwork { get; set; } = string.Empty;

    public string DestinationNetwork { get; set; } = string.Empty;

    public int MessageCount { get; set; }

    public string MessageNames { get; set; } = string.Empty;

    /// <summary>
    /// Stored rather than computed, so it is not checked against SourceNetwork and
    /// DestinationNetwork.
    /// </summary>
    public bool CrossNetwork { get; set; }
}

public sealed class EcuConnectivityRow
{
    public string SourceNode { get; set; } = string.Empty;

    public string DestinationNode { get; set; } = string.Empty;

    public string LinkType { get; set; } = string.Empty;

    public string Networks { get; set; } = string.Empty;

    public int MessageCount { get; set; }
}

public sealed class CommunicationTraceRow
{
    public string TraceId { get; set; } = string.Empty;

    public string SourceNode { get; set; } = string.Empty;

    public string SourceNetwork { get; set; } = string.Empty;

    public string GatewayNode { get; set; } = string.Empty;

    public string DestinationNode { get; set; } = string.Empty;

    public string DestinationNetwork { get; set; } = string.Empty;

    public string MessageName { get; set; } = string.Empty;

    /// <summary>
    /// Frame IDs appear as strings here and in the duplicate, missing-receiver and orphan rows.
    /// </summary>
    public string FrameId { get; set; } = string.Empty;

    public string PathDescription { get; set; } = string.Empty;

    public string RouteClassification { get; set; } = string.Empty;
}

public sealed class DuplicateMessageRow
{
    public string FrameId { get; set; } = string.Empty;

    /// <summary>
    /// Keeps the numeric form beside the FrameId string. Nothing here keeps the two in step, so
    /// both must be set together.
    /// </summary>
    public int FrameIdDecimal { get; set; }

    public string MessageNames { get; set; } = string.Empty;

    public string NetworkName { get; set; } = string.Empty;

    /// <summary>
    /// Holds how many times the frame ID was found, while MessageNames carries the matching names
    /// as one string.
    /// </summary>
    public int OccurrenceCount { get; set; }
}

public sealed class MissingReceiverRow
{
    public string MessageName { get; set; } = string.Empty;

    public string SignalName { get; set; } = string.Empty;

    public string TransmitterNode { get; set; } = string.Empty;

    public string FrameId { get; set; } = string.Empty;

    /// <summary>
    /// Free text describing what is missing for this message and signal pair.
    /// </summary>
    public string Issue { get; set; } = string.Empty;
}

public sealed class OrphanMessageRow
{
    public string MessageName { get; set; } = string.Empty;

    public string TransmitterNode { get; set; } = string.Empty;

    public string FrameId { get; set; } = string.Empty;

    public string ProtocolType { get; set; } = string.Empty;

    public string NetworkName { get; set; } = string.Empty;

    /// <summary>
    /// The data length code as an int, with no range check in this class.
    /// </summary>
    public int Dlc { get; set; }
}
