/*
 * Holds the architecture view of a network: its buses, ECU nodes and the connections between them,
 * with the source file name and system text. The lists are filled in place by whatever builds the
 * model. ArchitectureSummaryRow is a flattened, init-only row whose list-like columns are single
 * strings.
 */
namespace PrivoTro.Models.Architecture;

public sealed class ArchitectureModel
{
    public string SourceFileName { get; set; } = string.Empty;

    public string SystemName { get; set; } = string.Empty;

    public string SystemDescription { get; set; } = string.Empty;

    /// <summary>
    /// Counted fresh from Ecus on every read, so it follows later additions. With three ECUs of
    /// which one has IsGateway set, it returns 1. It returns 0 when Ecus is empty.
    /// </summary>
    public int GatewayCount => Ecus.Count(r => r.IsGateway);

    /// <summary>
    /// Stamped with the UTC time at construction unless a caller overwrites it.
    /// </summary>
    public DateTime GeneratedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Get-only and created new for each instance, so callers add items to it and cannot swap or
    /// null it.
    /// </summary>
    public List<ArchitectureBus> Buses { get; } = new();

    public List<ArchitectureEcuNode> Ecus { get; } = new();

    public List<ArchitectureConnection> Connections { get; } = new();
}

public sealed class ArchitectureBus
{
    public string BusId { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    public string BusType { get; set; } = Texts.ArchitectureDefaultBusType;

    public bool IsCanFd { get; set; }

    public int NominalBaudrate { get; set; }

    public int DataBaudrate { get; set; }

    /// <summary>
    /// Defaults to an empty array rather than null, so readers can enumerate it without a null
    /// check unless a caller assigns null.
    /// </summary>
    public IReadOnlyList<string> ConnectedEcuNames { get; set; } = Array.Empty<string>();
}

public sealed class ArchitectureEcuNode
{
    public string EcuName { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public bool IsGateway { get; set; }

    public IReadOnlyList<string> ConnectedBusIds { get; set; } = Array.Empty<string>();

    public int TransmittedMessageCount { get; set; }

    public int ReceivedMessageCount { get; set; }

    public IReadOnlyList<string> PeerEcuNames { get; set; } = Array.Empty<string>();

    public string SoftwareComponentName { get; set; } = string.Empty;

    public IReadOnlyList<string> FunctionalBlocks { get; set; } = Array.Empty<string>();

    public IReadOnlyList<string> OutputInterfaces { get; set; } = Array.Empty<string>();

    public IReadOnlyList<string> InputInterfaces { get; set; } = Array.Empty<string>();

    public IReadOnlyList<string> DependencyEcuNames { get; set; } = Array.Empty<string>();
}

public sealed class ArchitectureConnection
{
    public string SourceEcu { get; set; } = string.Empty;

    public string TargetEcu { get; set; } = string.Empty;

    public string BusId { get; set; } = string.Empty;

    public string MessageName { get; set; } = string.Empty;

    public uint CanId { get; set; }
}

/// <summary>
/// Init-only properties fix each value at construction, and list-valued data arrives here already
/// joined into strings.
/// </summary>
public sealed class ArchitectureSummaryRow
{
    public string EcuName { get; init; } = string.Empty;

    public string EcuType { get; init; } = string.Empty;

    public string ConnectedBus { get; init; } = string.Empty;

    public int TxMessages { get; init; }

    public int RxMessages { get; init; }

    public string SoftwareComponent { get; init; } = string.Empty;

    public string FunctionalBlocks { get; init; } = string.Empty;

    public string OutputInterfaces { get; init; } = string.Empty;

    public string InputInterfaces { get; init; } = string.Empty;

    public string Dependencies { get; init; } = string.Empty;
}
