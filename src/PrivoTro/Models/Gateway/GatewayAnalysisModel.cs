/*
 * Holds a gateway analysis result: bus info, per-gateway summaries, a routing matrix, routed
 * message and signal rows, routing paths, per-gateway message trees, per-destination dependency
 * graphs and impact rows. Every collection is a get-only list created with the model, so producers
 * append to it and consumers never see null. Multi-valued fields such as destination ECUs are held
 * as one string. Nothing here links one list to another, so keeping the summary counts and the
 * routed rows consistent rests on the code that fills them.
 */
namespace PrivoTro.Models.Gateway;

public sealed class GatewayAnalysisModel
{
    public string SourceFileName { get; set; } = string.Empty;

    public DateTime GeneratedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// The collection expression creates a fresh empty List for each model instance, so two models
    /// never share rows.
    /// </summary>
    public List<GatewayBusInfo> Buses { get; } = [];

    public List<GatewaySummaryRow> GatewaySummaries { get; } = [];

    /// <summary>
    /// Uses the same RoutingMatrixCell type as RoutingTableModel.Matrix, so cells can be passed
    /// between the two models without conversion.
    /// </summary>
    public List<RoutingMatrixCell> RoutingMatrix { get; } = [];

    public List<RoutedMessageRow> RoutedMessages { get; } = [];

    public List<RoutedSignalRow> RoutedSignals { get; } = [];

    public List<RoutingPathRow> RoutingPaths { get; } = [];

    public List<GatewayRoutedMessageTree> RoutedMessageTrees { get; } = [];

    public List<EcuDependencyGraph> EcuDependencyGraphs { get; } = [];

    public List<GatewayImpactAnalysisRow> GatewayImpactAnalysis { get; } = [];
}

public sealed class GatewayBusInfo
{
    public string BusId { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    public string BusType { get; set; } = string.Empty;
}

/// <summary>
/// SourceBuses and DestinationBuses are single strings, so a gateway spanning several buses has
/// them joined into one value rather than listed.
/// </summary>
public sealed class GatewaySummaryRow
{
    public string GatewayEcu { get; set; } = string.Empty;

    public string SourceBuses { get; set; } = string.Empty;

    public string DestinationBuses { get; set; } = string.Empty;

    public int RoutedMessageCount { get; set; }

    public int RoutedSignalCount { get; set; }

    public int InboundMessageCount { get; set; }

    public int OutboundMessageCount { get; set; }
}

public sealed class RoutingMatrixCell
{
    public string GatewayEcu { get; set; } = string.Empty;

    public string SourceBusId { get; set; } = string.Empty;

    public string SourceBusName { get; set; } = string.Empty;

    public string DestinationBusId { get; set; } = string.Empty;

    public string DestinationBusName { get; set; } = string.Empty;

    public int RoutedMessageCount { get; set; }

    public int RoutedSignalCount { get; set; }
}

public sealed class RoutedMessageRow
{
    /// <summary>
    /// Stored as a signed int, while ArchitectureConnection.CanId is uint, so moving an ID between
    /// the two needs an explicit conversion.
    /// </summary>
    public int CanId { get; set; }

    public string GatewayEcu { get; set; } = string.Empty;

    public string SourceBusName { get; set; } = string.Empty;

    public string DestinationBusName { get; set; } = string.Empty;

    public string InboundMessageName { get; set; } = string.Empty;

    public string OutboundMessageName { get; set; } = string.Empty;

    public string SourceEcu { get; set; } = string.Empty;

    public string DestinationEcus { get; set; } = string.Empty;

    public int SharedSignalCount { get; set; }
}

public sealed class RoutedSignalRow
{
    public string GatewayEcu { get; set; } = string.Empty;

    public string SourceBusName { get; set; } = string.Empty;

    public string DestinationBusName { get; set; } = string.Empty;

    public string SignalName { get; set; } = string.Empty;

    public string InboundMessageName { get; set; } = string.Empty;

    public string OutboundMessageName { get; set; } = string.Empty;

    public string SourceEcu { get; set; } = string.Empty;

    public string DestinationEcus { get; set; } = string.Empty;
}

public sealed class RoutingPathRow
{
    public string PathId { get; set; } = string.Empty;

    public string GatewayEcu { get; set; } = string.Empty;

    public string SourceBusId { get; set; } = string.Empty;

    public string SourceBusName { get; set; } = string.Empty;

    public string DestinationBusId { get; set; } = string.Empty;

    public string DestinationBusName { get; set; } = string.Empty;

    public int RoutedMessageCount { get; set; }

    public string Label { get; set; } = string.Empty;
}

/// <summary>
/// Groups routed messages under one gateway. Messages is get-only, so entries are appended after
/// the tree is created.
/// </summary>
public sealed class GatewayRoutedMessageTree
{
    public string GatewayEcu { get; set; } = string.Empty;

    public List<RoutedMessageTreeEntry> Messages { get; } = [];
}

public sealed class RoutedMessageTreeEntry
{
    public string MessageName { get; set; } = string.Empty;

    public string SourceEcu { get; set; } = string.Empty;

    public string DestinationEcus { get; set; } = string.Empty;

    public string BusPath { get; set; } = string.Empty;
}

/// <summary>
/// Keyed by destination ECU. Each chain names a message, the gateway it passed through and the
/// source ECU it came from.
/// </summary>
public sealed class EcuDependencyGraph
{
    public string DestinationEcu { get; set; } = string.Empty;

    public List<EcuDependencyChain> Chains { get; } = [];
}

public sealed class EcuDependencyChain
{
    public string MessageName { get; set; } = string.Empty;

    public string GatewayEcu { get; set; } = string.Empty;

    public string SourceEcu { get; set; } = string.Empty;
}

public sealed class GatewayImpactAnalysisRow
{
    public string GatewayEcu { get; set; } = string.Empty;

    public string SourceBusLabel { get; set; } = string.Empty;

    public string DestinationBusLabel { get; set; } = string.Empty;

    public int MessagesRouted { get; set; }

    /// <summary>
    /// A double percentage whose range and rounding this class does not constrain.
    /// </summary>
    public double SourceBusUtilizationPercent { get; set; }

    public int SourceBusMessageCount { get; set; }

    public double DestinationBusUtilizationPercent { get; set; }

    public int DestinationBusMessageCount { get; set; }

    public int DependentEcuCount { get; set; }

    public string AffectedEcus { get; set; } = string.Empty;

    /// <summary>
    /// A plain flag that defaults to false, and nothing here derives it from the bus labels.
    /// </summary>
    public bool IsSingleBusLogicalRoute { get; set; }
}
