/*
 * Turns a DEM configuration into the named string variables and boolean feature flags that the
 * base class's Generate fills into templates. CreateTemplate validates the configuration, builds
 * both dictionaries from it, and passes them to Generate together with the validation result. Each
 * DTC adds one row to each of four tables, in config.Dtcs order, so a DTC's row position matches
 * its index. The freeze-frame and snapshot DID strings are parsed separately for the variables and
 * again for the flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Configuration;
using PrivoTro;
using PrivoTro.Models.Common;
using PrivoTro.Models.Dem;

namespace Generation;

internal sealed class DemTemplateGenerator : TemplateGeneratorBase
{
    /// <summary>
    /// These bits are ORed into the status availability mask. TestFailed is always included, and
    /// the others depend on the configuration's Report switches.
    /// </summary>
    private const byte StatusTestFailed = 0x01;
    private const byte StatusPending = 0x04;
    private const byte StatusConfirmed = 0x08;
    private const byte StatusTestFailedSinceLastClear = 0x20;
    private const byte StatusWarningIndicator = 0x80;

    public override string TemplateFolderName => DiagnosticConstants.DemModuleName;
    protected override string Category => DiagnosticConstants.DemModuleName;
    protected override string ModuleDisplayName => DiagnosticConstants.DemModuleName;

    public GeneratedOutput CreateTemplate(DemConfig config, string? templateRootOverride = null)
    {
        ArgumentNullException.ThrowIfNull(config);
        // The validation result goes to Generate unchanged. Nothing here stops when validation
        // fails.
        var validation = config.Validate();
        IReadOnlyDictionary<string, string> variables = BuildTemplateVariables(config);
        IReadOnlyDictionary<string, bool> featureFlags = BuildFeatureFlags(config);
        return Generate(validation, variables, featureFlags, templateRootOverride);
    }

    /// <summary>
    /// Every DTC's four rows share the identifier derived from its event name. dtcIndex counts from
    /// 0 in list order, so the third DTC gets index 2 in the config table.
    /// </summary>
    private static Dictionary<string, string> BuildTemplateVariables(DemConfig config)
    {
        var configTable = new StringBuilder();
        var dtcEntryTable = new StringBuilder();
        var idMacroTable = new StringBuilder();
        var statusMacroTable = new StringBuilder();
        ushort dtcIndex = 0;

        foreach (DemDtc dtc in config.Dtcs)
        {
            string eventName = ConfigNaming.ToIdentifierName(dtc.EventName);
            string memberName = $"{DiagnosticConstants.IdPrefix}{eventName}";
            string macro = $"{DiagnosticConstants.IdMacroPrefix}{eventName}";
            HexParse.TryParseHex(dtc.Dtc, out uint code);

            // A threshold of zero or less falls back to a default. Aging takes the configuration
            // default, and debounce and confirmation take 1. For example, AgingThreshold 0 with
            // DefaultAgingCycles 40 yields 40.
            int ageThreshold = dtc.AgingThreshold > 0 ? dtc.AgingThreshold : config.DefaultAgingCycles;
            int debounce = dtc.DebounceThreshold > 0 ? dtc.DebounceThreshold : 1;
            int confirmation = dtc.ConfirmationThreshold > 0 ? dtc.ConfirmationThreshold : 1;
            // Any operation cycle other than Power, Warmup or Obd is emitted as None.
            string operationCycle = dtc.OperationCycle switch
            {
                DemOperationCycle.Power => DiagnosticConstants.OpCyclePower,
                DemOperationCycle.Warmup => DiagnosticConstants.OpCycleWarmup,
                DemOperationCycle.Obd => DiagnosticConstants.OpCycleObd,
                _ => DiagnosticConstants.OpCycleNone
            };
            // Every kind except EmissionRelated is emitted as the software category.
            string category = dtc.DtcKind == DemDtcKind.EmissionRelated
                ? DiagnosticConstants.KindEmissionRelated
                : DiagnosticConstants.KindSoftware;

            // The alignment of -26 left-aligns the name and pads it to 26 characters. Longer names
            // are written in full, not cut.
            configTable.AppendLine($"{DiagnosticConstants.ConfigRowIndent}{memberName,-26}{DiagnosticConstants.ConfigRowOpen}{dtcIndex}{DiagnosticConstants.ConfigRowSuffix}");
            // The DTC code is written as at least six uppercase hex digits, so 0x1A2B becomes
            // 001A2B.
            dtcEntryTable.AppendLine($"{DiagnosticConstants.ConfigRowIndent}{macro,-26}{DiagnosticConstants.HexValueOpen}{code:X6}{DiagnosticConstants.ConfigRowSuffix}");
            idMacroTable.AppendLine($"{DiagnosticConstants.RowOpen}{memberName}{DiagnosticConstants.ListSeparator}{macro}{DiagnosticConstants.RowClose}");
            // A freeze frame or snapshot is marked on only when both the DTC and the configuration
            // enable it. Severity is cast to a byte and written as two hex digits, so severity 5
            // prints as 05.
            statusMacroTable.AppendLine($"{DiagnosticConstants.RowOpen}{memberName}{DiagnosticConstants.ListSeparator}{macro}{DiagnosticConstants.ListSeparator}{ageThreshold}{DiagnosticConstants.ValueSeparator}{Bool(dtc.FreezeFrameEnabled && config.FreezeFrameEnabled)}{DiagnosticConstants.ListSeparator}{Bool(dtc.SnapshotEnabled && config.SnapshotEnabled)}{DiagnosticConstants.ListSeparator}{debounce}{DiagnosticConstants.ValueSeparator}{confirmation}{DiagnosticConstants.ValueSeparator}{operationCycle}{DiagnosticConstants.ListSeparator}{dtc.NvMBlockId}{DiagnosticConstants.DtcMacroSeparator}{(byte)dtc.Severity:X2}{DiagnosticConstants.ValueSeparator}{category}{DiagnosticConstants.RowClose}");
            dtcIndex++;
        }

        // Example: with only ReportPending and ReportConfirmed set, the mask is 0x01 | 0x04 | 0x08
        // = 0x0D.
        byte statusAvailabilityMask = (byte)(StatusTestFailed
            | (config.ReportPending ? StatusPending : 0)
            | (config.ReportConfirmed ? StatusConfirmed : 0)
            | (config.ReportTestFailedSinceClear ? StatusTestFailedSinceLastClear : 0)
            | (config.ReportWarningIndicator ? StatusWarningIndicator : 0));
        // The parse error text is discarded, and only the values that parsed are used.
        IReadOnlyList<uint> ffDids = HexParse.ParseHexList(config.FreezeFrameDids, out string _);
        IReadOnlyList<uint> snapDids = HexParse.ParseHexList(config.SnapshotDids, out string _);

        // Keys are compared ordinally. Each table has its trailing line break trimmed so the last
        // row doesn't leave an empty line where the variable is inserted.
        return new Dictionary<string, string>(System.StringComparer.Ordinal)
        {
            [DiagnosticConstants.DemDtcCountVariable] = config.Dtcs.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
            [DiagnosticConstants.DemConfigTableVariable] = configTable.ToString().TrimEnd('\r', '\n'),
            [DiagnosticConstants.DemDtcEntryTableVariable] = dtcEntryTable.ToString().TrimEnd('\r', '\n'),
            [DiagnosticConstants.DemIdMacroTableVariable] = idMacroTable.ToString().TrimEnd('\r', '\n'),
            [DiagnosticConstants.DemStatusMacroTableVariable] = statusMacroTable.ToString().TrimEnd('\r', '\n'),
            [DiagnosticConstants.DemAvailabilityMaskVariable] = $"{DiagnosticConstants.HexPrefix}{statusAvailabilityMask:X2}{DiagnosticConstants.ConfigRowSuffix}",
            [DiagnosticConstants.DemSlotTotalVariable] = config.PrimaryMemorySize.ToString(System.Globalization.CultureInfo.InvariantCulture),
            [DiagnosticConstants.DemAgingFallbackVariable] = config.DefaultAgingCycles.ToString(System.Globalization.CultureInfo.InvariantCulture),
            [DiagnosticConstants.DemClearModeVariable] = config.ClearBehavior switch
            {
                DemClearBehavior.ClearByDtc => DiagnosticConstants.ClearModeClearByDtc,
                DemClearBehavior.ClearByGroup => DiagnosticConstants.ClearModeClearByGroup,
                _ => DiagnosticConstants.ClearModeClearByOpCycle
            },
            [DiagnosticConstants.DemFfCountVariable] = (config.FreezeFrameEnabled ? ffDids.Count : 0).ToString(System.Globalization.CultureInfo.InvariantCulture),
            [DiagnosticConstants.DemFfDidListVariable] = BuildDidList(config.FreezeFrameEnabled ? ffDids : System.Array.Empty<uint>()),
            [DiagnosticConstants.DemSnapCountVariable] = (config.SnapshotEnabled ? snapDids.Count : 0).ToString(System.Globalization.CultureInfo.InvariantCulture),
            [DiagnosticConstants.DemSnapDidListVariable] = BuildDidList(config.SnapshotEnabled ? snapDids : System.Array.Empty<uint>())
        };
    }

    /// <summary>
    /// Freeze-frame and snapshot flags need the feature enabled and at least one parsed DID. The
    /// count variables check only the enable switch, so an enabled feature with no valid DIDs gives
    /// a count of 0 and a flag of false.
    /// </summary>
    private static Dictionary<string, bool> BuildFeatureFlags(DemConfig config) =>
        new(System.StringComparer.Ordinal)
        {
            [DiagnosticConstants.FlagAging] = config.AgingEnabled,
            [DiagnosticConstants.FlagPersist] = config.ClearPersistsToNvM,
            [DiagnosticConstants.FlagFreezeFrame] = config.FreezeFrameEnabled && HexParse.ParseHexList(config.FreezeFrameDids, out string _).Count > 0,
            [DiagnosticConstants.FlagSnapshot] = config.SnapshotEnabled && HexParse.ParseHexList(config.SnapshotDids, out string _).Count > 0,
            [DiagnosticConstants.FlagWarningIndicator] = config.ReportWarningIndicator
        };

    private static string Bool(bool value) => value ? DiagnosticConstants.BoolTrue : DiagnosticConstants.BoolFalse;

    /// <summary>
    /// An empty list yields the none marker. Otherwise each DID becomes four uppercase hex digits,
    /// one per line, joined with the platform newline.
    /// </summary>
    private static string BuildDidList(IReadOnlyList<uint> dids) =>
        dids.Count == 0
            ? DiagnosticConstants.DidListNone
            : string.Join(System.Environment.NewLine, dids.Select(d => $"{DiagnosticConstants.EmbeddedSStruct}{d:X4}{DiagnosticConstants.EmbeddedSEnd}"));
}
