using PrivoTro.Models.Common;

namespace PrivoTro.Models.Dem;

/// <summary>
/// One diagnostic event — a named DTC event with its debounce, confirmation and aging settings.
/// </summary>
public sealed class DemDtc
{
    /// <summary>The event's C identifier.</summary>
    public string EventName { get; set; } = C.DemDefaultEventName;

    /// <summary>The DTC, as free text.</summary>
    public string Dtc { get; set; } = C.DemDefaultDtc;

    /// <summary>The debounce threshold.</summary>
    public int DebounceThreshold { get; set; } = 1;

    /// <summary>The confirmation threshold.</summary>
    public int ConfirmationThreshold { get; set; } = 1;

    /// <summary>The operation cycle that qualifies this event.</summary>
    public DemOperationCycle OperationCycle { get; set; } = DemOperationCycle.Ignition;

    /// <summary>The aging threshold in aging cycles.</summary>
    public int AgingThreshold { get; set; }

    /// <summary>The NvM block the event's records live in.</summary>
    public int NvMBlockId { get; set; }

    /// <summary>
    /// The severity.
    /// </summary>
    public DemSeverity Severity { get; set; }

    /// <summary>
    /// The DTC kind.
    /// </summary>
    public DemDtcKind DtcKind { get; set; }

    /// <summary>Whether this event stores a freeze-frame record.</summary>
    public bool FreezeFrameEnabled { get; set; } = true;

    /// <summary>Whether this event stores a snapshot-data record.</summary>
    public bool SnapshotEnabled { get; set; }

    /// <summary>Deep copy.</summary>
    public DemDtc Clone() => new()
    {
        EventName = EventName,
        Dtc = Dtc,
        AgingThreshold = AgingThreshold,
        DebounceThreshold = DebounceThreshold,
        ConfirmationThreshold = ConfirmationThreshold,
        OperationCycle = OperationCycle,
        NvMBlockId = NvMBlockId,
        Severity = Severity,
        DtcKind = DtcKind,
        FreezeFrameEnabled = FreezeFrameEnabled,
        SnapshotEnabled = SnapshotEnabled,
    };
}
