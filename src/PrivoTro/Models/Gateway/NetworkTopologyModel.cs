/*
 * Holds the output of one routing engine run, RoutingEngineResult, together with the bus, ECU,
 * multi-bus ECU and cross-bus path rows of a topology. The result's parts are init-only, so they
 * are fixed once the object initializer runs. Those with initializers default to empty models or
 * empty arrays. The topology's lists are get-only and filled in place.
 */
using PrivoTro.Models.Architecture;

namespace PrivoTro.Models.Gateway;

public sealed class RoutingEngineResult
{
    /// <summary>
    /// Internal and without an initializer, so it keeps the default value of
    /// FeatureExecutionMetrics unless set at construction.
    /// </summary>
    internal FeatureExecutionMetrics Metrics { get; init; }

    public NetworkTopologyModel Topology { get; init; } = new();

    public GatewayAnalysisModel GatewayAnalysis { get; init; } = new();

    public RoutingTableModel RoutingTable { get; init; } = new();

    public NetworkEngineeringModel Engineering { get; init; } = new();

    public RoutingValidationResult Validation { get; init; } = new();

    /// <summary>
    /// False unless the producer sets it. VerificationIssues is a separate list and is not checked
    /// against this flag here.
    /// </summary>
    public bool OutputVerified { get; init; }

    public IReadOnlyList<string> EngineeringInsights { get; init; } = Array.Empty<string>();

    public string CalculationMethodology { get; init; } = string.Empty;

    public IReadOnlyList<string> VerificationIssues { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Internal like Metrics. The type is named relative to the enclosing namespaces, and the value
    /// defaults to an empty array.
    /// </summary>
    internal IReadOnlyList<Mapping.PortMappingFinding> MappingFindings { get; init; } =
        Array.Empty<Mapping.PortMappingFinding>();
}

public sealed class NetworkTopologyModel
{
    public string SourceFileName { get; set; } = string.Empty;

    public DateTime GeneratedAtUtc { get; set; } = DateTime.UtcNow;

    public List<TopologyBusRow> Buses { get; } = [];

    public List<TopologyEcuRow> Ecus { get; } = [];

    public List<MultiBusEcuRow> MultiBusEcus { get; } = [];

    public List<CrossBusPathRow> CrossBusPaths { get; } = [];
}

public sealed class TopologyBusRow
{
    public string BusId { get; set; } = string.Empty;

    public string BusName { get; set; } = string.Empty;

    public string BusType { get; set; } = string.Empty;

    public bool IsCanFd { get; set; }

    public int ConnectedEcuCount { get; set; }

    public string ConnectedEcus { get; set; } = string.Empty;
}

public sealed class TopologyEcuRow
{
    public string EcuName { get; set; } = string.Empty;

    public string EcuType { get; set; } = string.Empty;

    public int ConnectedBusCount { get; set; }

    /// <summary>
    /// Stored beside ConnectedBusCount rather than computed from it, so the producer sets both.
    /// </summary>
    public bool IsMultiBus { get; set; }

    public string ConnectedBuses { get; set; } = string.Empty;

    public int TxMessages { get; set; }

    public int RxMessages { get; set; }
}

public sealed class MultiBusEcuRow
{
    public string EcuName { get; set; } = string.Empty;

    public string EcuType { get; set; } = string.Empty;

    public int ConnectedBusCount { get; set; }

    public string ConnectedBuses { get; set; } = string.Empty;
}

public sealed class CrossBusPathRow
{
    public string PathId { get; set; } = string.Empty;

    public string GatewayEcu { get; set; } = string.Empty;

    public string SourceBus { get; set; } = string.Empty;

    public string DestinationBus { get; set; } = string.Empty;

    public int RoutedMessageCount { get; set; }

    public int RoutedSignalCount { get; set; }
}
