/*
 * Cross-checks the DCM, DEM, NvM, EcuM, BswM and NM configurations against one another and reports
 * inconsistencies that no single config validator sees. Validate runs three check groups in a
 * fixed order. Each group writes errors and warnings into one shared ConfigValidationBuilder, and
 * two of them also append plain-text notes for checks that passed. DID references are compared as
 * parsed numbers, so two spellings that parse to the same value match. ValidateBaseline runs the
 * same checks on the baseline configurations.
 */
using PrivoTro.Models.Dcm;
using PrivoTro.Models.Dem;
using PrivoTro.Models.NvM;

namespace PrivoTro.Models.Common;

/// <summary>
/// Cross-stack sanity checks for the Diagnostic + Execution BSW configurations. These catch the
/// kind of misconfiguration that ARxml emission alone won't reveal: "you enabled DTC clear
/// persistence but didn't define any NvM redundant block", "you enabled FreezeFrame but the DID it
/// points at ReadEnabled = false", "BswM rule references ComMChannel 7 when only 2 NM channels exist",
/// and so on.
///
/// Findings are reported as errors or warnings, together with informational integration notes.
/// </summary>
public static class StackIntegrationValidator
{
    /// <summary>Result of <see cref="Validate(DcmConfig, DemConfig, NvMConfig, Models.EcuM.EcuMConfig, Models.BswM.BswMConfig, Models.Nm.NmConfig)"/>.</summary>
    public sealed record StackValidationReport(
        IReadOnlyList<ConfigValidationFinding> Findings,
        IReadOnlyList<string> IntegrationNotes)
    {
        /// <summary>True when <see cref="Findings"/> contains at least one <see cref="ConfigValidationSeverity.Error"/>.</summary>
        public bool HasErrors => Findings.Any(f => f.Severity == ConfigValidationSeverity.Error);

        /// <summary>True when <see cref="Findings"/> contains at least one <see cref="ConfigValidationSeverity.Warning"/>.</summary>
        public bool HasWarnings => Findings.Any(f => f.Severity == ConfigValidationSeverity.Warning);
    }

    /// <summary>Runs every integration check against the supplied configs and returns the union of findings.</summary>
    public static StackValidationReport Validate(
        DcmConfig dcm,
        DemConfig dem,
        NvMConfig nvm,
        Models.EcuM.EcuMConfig ecuM,
        Models.BswM.BswMConfig bswM,
        Models.Nm.NmConfig nm)
    {
        // Every check below dereferences all six configs, so a null is rejected here with
        // ArgumentNullException before any finding is collected.
        System.ArgumentNullException.ThrowIfNull(dcm);
        System.ArgumentNullException.ThrowIfNull(dem);
        System.ArgumentNullException.ThrowIfNull(nvm);
        System.ArgumentNullException.ThrowIfNull(ecuM);
        System.ArgumentNullException.ThrowIfNull(bswM);
        System.ArgumentNullException.ThrowIfNull(nm);

        // The builder gathers the findings from every check, while notes go in a separate list
        // because they describe checks that passed, not problems.
        var builder = new ConfigValidationBuilder();
        var notes = new List<string>();

        ValidateDcmDtcInteractions(dcm, dem, nvm, builder, notes);
        ValidateExecutionWakeupSources(ecuM, bswM, nm, builder, notes);
        ValidateNvmDemInteractions(dem, nvm, builder);

        // Only the findings are taken from the builder, and the notes keep the order in which the
        // checks added them.
        return new StackValidationReport(builder.Build().Findings, notes);
    }

    /// <summary>Convenience overload pulling each config from <see cref="BaselineConfigurations"/>.</summary>
    public static StackValidationReport ValidateBaseline() => Validate(
        BaselineConfigurations.GetDcmConfig(),
        BaselineConfigurations.GetDemConfig(),
        BaselineConfigurations.GetNvMConfig(),
        BaselineConfigurations.GetEcuMConfig(),
        BaselineConfigurations.GetBswMConfig(),
        BaselineConfigurations.GetNmConfig());

    // ------------------------------------------------------------------
    // DCM ↔ DEM ↔ NvM
    // ------------------------------------------------------------------

    private static void ValidateDcmDtcInteractions(
        DcmConfig dcm,
        DemConfig dem,
        NvMConfig nvm,
        ConfigValidationBuilder builder,
        List<string> notes)
    {
        // FirstOrDefault takes the first service with each SID, so a later entry with the same SID
        // is not consulted even if it is the enabled one.
        var readDtcInfoService = dcm.Services.FirstOrDefault(s => s.Sid == 0x19);
        var clearDtc = dcm.Services.FirstOrDefault(s => s.Sid == 0x14);

        // The service checks apply only when DEM has DTCs, so with none a missing SID 0x19 or 0x14
        // is not reported.
        if (dem.Dtcs.Count > 0)
        {
            // A missing service and a disabled one are treated alike and both raise the same
            // error.
            if (readDtcInfoService is null || !readDtcInfoService.Enabled)
            {
                builder.AddError("DCM_DEM_DIAGCC",
                    "DEM has DTC variant(s) but DCM SID 0x19 ReadDTCInformation is missing or disabled. "
                    + "Real deployments need ReadDTCInformation to expose those DTCs over UDS.");
            }
            else
            {
                notes.Add("DTCs configured in DEM and ReadDTCInformation (SID 0x19) is enabled.");
            }

            // A missing or disabled ClearDTC is only a warning, while a missing or disabled
            // ReadDTCInformation is an error.
            if (clearDtc is null || !clearDtc.Enabled)
            {
                builder.AddWarning("DCM_DEM_DIAGCC",
                    "ClearDTC (SID 0x14) is not configured or disabled. Service list import can add SID 0x14; runtime behaviour still requires vendor tuning.");
            }
        }

        if (dem.ClearPersistsToNvM)
        {
            // The block is found by a case-insensitive substring match on its name, and the first
            // match wins; with blocks "NvM_Calib" then "DemPrimary", "DemPrimary" is picked and
            // any later DEM-named block is ignored.
            var demBlock = nvm.Blocks.FirstOrDefault(b => b.Name.Contains("DEM", StringComparison.OrdinalIgnoreCase));
            if (demBlock is null)
            {
                builder.AddError("DEM_NVM_BLK",
                    "DEM clear-persistence is on but no NvM block containing 'DEM' exists. Add the canonical DEM memory block first.");
            }
            else if (demBlock.BlockManagement != NvMBlockManagement.Redundant)
            {
                // A DEM block with any other management type gets only a warning, and only
                // Redundant yields the confirming note.
                builder.AddWarning("DEM_NVM_BLK",
                    $"DEM clear-persistence is on but its NvM block '{demBlock.Name}' is not Redundant. Re-write of long-lived flags lacks redundant safety.");
            }
            else
            {
                notes.Add($"DEM memory persists via redundant NvM block '{demBlock.Name}'.");
            }
        }

        // Freeze-frame and snapshot lists share one helper, and the label only changes the warning
        // text so the user can see which list is affected.
        ValidateDcmDidFreezeFrameSnapshot(
            dcm,
            dem,
            "FreezeFrame",
            dem.FreezeFrameEnabled,
            dem.FreezeFrameDids,
            builder);

        ValidateDcmDidFreezeFrameSnapshot(
            dcm,
            dem,
            "Snapshot",
            dem.SnapshotEnabled,
            dem.SnapshotDids,
            builder);

        // Unlike the helper's set, this one includes DIDs whose ReadEnabled is false. IDs that
        // fail to parse are filtered out first, so the 0u fallback in Select is never taken.
        var definedDids = dcm.Dids
            .Where(d => HexParse.TryParseHex(d.Id, out _))
            .Select(d => HexParse.TryParseHex(d.Id, out var v) ? v : 0u)
            .ToHashSet();

        // A disabled freeze frame iterates an empty collection. A DID that is absent from DCM
        // altogether is reported twice, here and by the helper, because it is also not
        // read-enabled. A DID that exists but is not readable gets only the helper's warning.
        foreach (var did in dem.FreezeFrameEnabled ? ParseHexCsv(dem.FreezeFrameDids) : [])
        {
            if (!definedDids.Contains(did))
            {
                builder.AddWarning("DEM_DID_XREF",
                    $"DEM.FreezeFrameEnabled references DID 0x{did:X4} but no DCM DID with that ID is defined. "
                    + "Add a DCM DID with that Id (with ReadEnabled = true) or remove it from the FreezeFrame list.");
            }
        }
    }

    private static void ValidateDcmDidFreezeFrameSnapshot(
        DcmConfig dcm,
        DemConfig dem,
        string sectionLabel,
        bool enabled,
        string csv,
        ConfigValidationBuilder builder)
    {
        // A disabled section returns before any parsing and adds no findings.
        if (!enabled)
        {
            return;
        }

        var list = ParseHexCsv(csv);
        // A list with no 16-bit values left after parsing also adds no findings and skips building
        // the set.
        if (list.Count == 0)
        {
            return;
        }

        // Only read-enabled DIDs count here: a DCM DID "F190" with ReadEnabled false and a list of
        // "F190" gives the warning for DID 0xF190.
        var readable = dcm.Dids
            .Where(d => d.ReadEnabled && HexParse.TryParseHex(d.Id, out _))
            .Select(d => HexParse.TryParseHex(d.Id, out var v) ? v : 0u)
            .ToHashSet();

        // The list is not deduplicated, so a DID listed twice gives two warnings.
        foreach (var want in list)
        {
            if (!readable.Contains(want))
            {
                builder.AddWarning("DEM_DID_XREF",
                    $"{sectionLabel} references DID 0x{want:X4} but no DCM DID with ReadEnabled = true uses that ID. "
                    + "Add a DCM read-enabled DID with that Id or remove it from the list.");
            }
        }
    }

    // ------------------------------------------------------------------
    // EcuM ↔ BswM ↔ Nm
    // ------------------------------------------------------------------

    private static void ValidateExecutionWakeupSources(
        Models.EcuM.EcuMConfig ecuM,
        Models.BswM.BswMConfig bswM,
        Models.Nm.NmConfig nm,
        ConfigValidationBuilder builder,
        List<string> notes)
    {
        // Counts are compared, not channel identities, so one enabled CAN wakeup satisfies any
        // number of NM CAN channels.
        var nmCanChannels = nm.Channels.Count(c => c.BusType == Models.Nm.NmBusType.Can);
        // Null entries and disabled wakeup sources are not counted.
        var canWakeups = ecuM.WakeupSources.Count(w => w is not null && w.Enabled && w.Source == Models.EcuM.EcuMWakeupBus.Can);

        // With no NM CAN channels neither branch runs, so nothing is reported whatever EcuM holds.
        if (nmCanChannels > 0 && canWakeups == 0)
        {
            builder.AddWarning("NM_ECUM_WAKE",
                $"{nmCanChannels} CAN channel(s) are declared in NM but EcuM has no enabled CAN wakeup source. "
                + "ECU will not respond to NM bus activity and will sleep straight through.");
        }
        else if (nmCanChannels > 0 && canWakeups > 0)
        {
            notes.Add(
                "NM declares CAN channel(s) and EcuM has CAN wakeup source(s) "
                + "(note: the EcuM wakeup source MCAL channel ID is captured in a separate field — currently this is a count-based sanity check).");
        }

        // BswM action lists must reference channel indices that NM declares.
        foreach (var channel in bswM.ActionLists.Where(list => list.ComMChannel >= 0).Select(list => list.ComMChannel).Distinct().ToList())
        {
            // ComMChannel is treated as a zero-based index into all NM channels, whatever their
            // bus type. With 2 channels, values 0 and 1 pass and 2 is an error. The -1 default is
            // filtered out above, and Distinct makes several lists that share one bad value
            // produce a single error.
            if (channel >= nm.Channels.Count)
            {
                builder.AddError("BSWM_NM_XREF",
                    $"A BswM action list references ComMChannel = {channel} but NM declares "
                    + $"only {nm.Channels.Count} channel(s).");
            }
        }

        // Any rule triggers this warning, whatever its mode, including Shutdown rules.
        if (bswM.Rules.Count > 0 && !ecuM.RunStateEnabled)
        {
            builder.AddWarning("BSWM_EMPTY_RUNSTATE",
                "BswM defines one or more rules but EcuM.RunStateEnabled is false. Without RUN-state transitions the BswM rules never fire after start-up.");
        }
    }

    // ------------------------------------------------------------------
    // Internal helpers
    // ------------------------------------------------------------------

    private static void ValidateNvmDemInteractions(DemConfig dem, NvMConfig nvm, ConfigValidationBuilder builder)
    {
        // With no blocks configured, block references are not checked at all, so a DTC naming
        // block #3 goes unreported.
        if (nvm.Blocks.Count == 0)
        {
            return;
        }

        // A NvMBlockId of 0 or less means the DTC has no block and is skipped.
        var nvmInterestedDtcs = dem.Dtcs.Where(d => d.NvMBlockId > 0);
        foreach (var d in nvmInterestedDtcs)
        {
            // IDs are treated as one-based: with 4 blocks, IDs 1 to 4 pass and 5 is an error.
            if (d.NvMBlockId > nvm.Blocks.Count)
            {
                builder.AddError("DEM_NVM_BLK",
                    $"DTC '{d.EventName}' claims the authoritative NvM block is #{d.NvMBlockId}, but only {nvm.Blocks.Count} block(s) are configured.");
            }
        }
    }

    /// <summary>Parses a list of hex DID tokens, keeping only 16-bit values.</summary>
    private static List<uint> ParseHexCsv(string csv) =>
        HexParse.ParseHexList(csv, out _).Where(static v => v <= 0xFFFFu).ToList();
}
