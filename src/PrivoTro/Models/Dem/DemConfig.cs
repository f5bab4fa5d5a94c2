using System.ComponentModel;
using PrivoTro.Models.Common;

namespace PrivoTro.Models.Dem;

/// <summary>
/// The diagnostic event manager configuration — the event list, the status report switches,
/// the primary memory size, aging, clear behaviour and the freeze-frame/snapshot settings.
/// </summary>
public sealed class DemConfig
{
    /// <summary>The configured events.</summary>
    public BindingList<DemDtc> Dtcs { get; } = [];

    /// <summary>Whether the status report may report a pending status.</summary>
    public bool ReportPending { get; set; } = true;

    /// <summary>Whether the status report may report a confirmed status.</summary>
    public bool ReportConfirmed { get; set; } = true;

    /// <summary>Whether the status report may report a test failure since the last clear.</summary>
    public bool ReportTestFailedSinceClear { get; set; } = true;

    /// <summary>Whether the status report may report the warning indicator status.</summary>
    public bool ReportWarningIndicator { get; set; }

    /// <summary>The primary memory size.</summary>
    public int PrimaryMemorySize { get; set; } = 16;

    /// <summary>The aging switch.</summary>
    public bool AgingEnabled { get; set; } = true;

    /// <summary>The default aging-cycle threshold.</summary>
    public int DefaultAgingCycles { get; set; } = 40;

    /// <summary>How a clear behaves.</summary>
    public DemClearBehavior ClearBehavior { get; set; }

    /// <summary>Whether a clear is persisted to NvM.</summary>
    public bool ClearPersistsToNvM { get; set; } = true;

    /// <summary>Whether freeze frames are stored.</summary>
    public bool FreezeFrameEnabled { get; set; } = true;

    /// <summary>The freeze-frame DIDs.</summary>
    public string FreezeFrameDids { get; set; } = C.DemDefaultFreezeFrameDids;

    /// <summary>Whether snapshots are stored.</summary>
    public bool SnapshotEnabled { get; set; }

    /// <summary>The snapshot DIDs.</summary>
    public string SnapshotDids { get; set; } = C.DemDefaultSnapshotDids;

    /// <summary>Deep copy.</summary>
    public DemConfig Clone()
    {
        // Scalar settings are copied first; the event list is filled afterwards because Dtcs has
        // no setter.
        DemConfig copy = new()
        {
            ReportPending = ReportPending,
            ReportConfirmed = ReportConfirmed,
            ReportTestFailedSinceClear = ReportTestFailedSinceClear,
            ReportWarningIndicator = ReportWarningIndicator,
            PrimaryMemorySize = PrimaryMemorySize,
            AgingEnabled = AgingEnabled,
            DefaultAgingCycles = DefaultAgingCycles,
            ClearBehavior = ClearBehavior,
            ClearPersistsToNvM = ClearPersistsToNvM,
            FreezeFrameEnabled = FreezeFrameEnabled,
            FreezeFrameDids = FreezeFrameDids,
            SnapshotEnabled = SnapshotEnabled,
            SnapshotDids = SnapshotDids,
        };
        // Each event is cloned so the copy shares no DemDtc instance with this configuration.
        foreach (DemDtc dtc in Dtcs)
        {
            copy.Dtcs.Add(dtc.Clone());
        }
        return copy;
    }

    /// <summary>The seed configuration with three events.</summary>
    public static DemConfig CreateDefault() => new()
    {
        Dtcs =
        {
            new() { EventName = C.DemDefaultEventBrake, Dtc = C.DemDefaultDtcBrake, FreezeFrameEnabled = true },
            new() { EventName = C.DemDefaultEventEngine, Dtc = C.DemDefaultDtcEngine, FreezeFrameEnabled = true, SnapshotEnabled = true },
            new() { EventName = C.DemDefaultEventNetwork, Dtc = C.DemDefaultDtcNetwork },
        },
    };

    /// <summary>Validates the current settings.</summary>
    public ConfigValidation Validate() => new DemConfigValidator().Validate(this);
}
