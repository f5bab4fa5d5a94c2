/*
 * Enumerations for DEM settings: how DTCs are cleared, the operation cycle, the ISO 14229-1
 * severity byte, and a DTC's kind.
 */
namespace PrivoTro.Models.Dem;

public enum DemClearBehavior
{
    ClearByDtc,
    ClearByGroup
}

public enum DemOperationCycle
{
    Power,
    Ignition,
    Warmup,
    Obd
}

/// <summary>The DTC severity byte of ISO 14229-1.</summary>
public enum DemSeverity : byte
{
    None = 0x00,
    MaintenanceOnly = 0x20,
    CheckAtNextHalt = 0x40,
    CheckImmediately = 0x80
}

public enum DemDtcKind
{
    Software,
    EmissionRelated
}
