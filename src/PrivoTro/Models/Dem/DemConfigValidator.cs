/*
 * Checks a DemConfig and collects every problem in a ConfigValidationBuilder instead of stopping
 * at the first one, then returns the built ConfigValidation. Validate first checks the entry
 * count, then walks each DTC entry once. It uses three sets to spot repeated names, repeated
 * generated identifiers and repeated codes. Finally it checks memory size, aging, and the
 * freeze-frame and snapshot lists. Problems are split into errors and warnings, and
 * ValidateDidList handles both DID lists the same way.
 */
using App.Localization;
using PrivoTro.Models.Common;

namespace PrivoTro.Models.Dem;

public sealed class DemConfigValidator
{
    /// <summary>
    /// Upper bound on the number of DTC entries. A config with more entries gets an error, and zero
    /// entries is a separate error.
    /// </summary>
    public const int MaxEvents = 255;

    /// <summary>
    /// Largest accepted code is 0xFFFFFF = 16777215, the biggest value that fits in three bytes.
    /// For example, 0x1000000 is rejected.
    /// </summary>
    public const uint MaxDtcCode = 0xFFFFFF;

    public ConfigValidation Validate(DemConfig config)
    {
        ArgumentNullException.ThrowIfNull(config, StringTable.dzf());

        ConfigValidationBuilder builder = new();

        if (config.Dtcs.Count == 0)
        {
            builder.AddError(StringTable.eky(), StringTable.ekz());
        }
        else if (config.Dtcs.Count > MaxEvents)
        {
            builder.AddError(StringTable.eky(), $"{config.Dtcs.Count}{StringTable.ela()}{MaxEvents}{StringTable.elb()}");
        }

        // Names are compared case-insensitively, so "Foo" and "foo" clash. Generated enumerators
        // are compared exactly, which catches distinct names that ToIdentifierName maps to the
        // same identifier.
        HashSet<string> seenNames = new(StringComparer.OrdinalIgnoreCase);
        HashSet<uint> seenDtcs = [];
        HashSet<string> seenEnumerators = new(StringComparer.Ordinal);

        foreach (DemDtc dtc in config.Dtcs)
        {
            // Blank names share one placeholder label, so a second blank entry is also reported as
            // a duplicate name.
            string label = string.IsNullOrWhiteSpace(dtc.EventName) ? StringTable.edm() : dtc.EventName.Trim();

            if (string.IsNullOrWhiteSpace(dtc.EventName))
            {
                builder.AddError(StringTable.elc(), StringTable.eld());
            }
            else if (!ConfigNaming.IsValidIdentifier(dtc.EventName.Trim()))
            {
                builder.AddWarning(StringTable.elc(), StringTable.edp() + label + StringTable.edq());
            }

            if (!seenNames.Add(label))
            {
                builder.AddError(StringTable.elc(), StringTable.ele() + label + StringTable.dsh());
            }

            // Uses the untrimmed name, and the enumerator clash check also runs for blank names.
            string enumerator = ConfigNaming.ToIdentifierName(dtc.EventName);

            if (!seenEnumerators.Add(enumerator))
            {
                builder.AddError(StringTable.elc(), $"{StringTable.elf()}{label}{StringTable.elg()}{enumerator}{StringTable.dsh()}");
            }

            // An unparsable code gets one error and skips the range, zero and duplicate checks. A
            // parsed code is added to seenDtcs even when it is out of range, so a repeat of it is
            // still reported as a duplicate.
            if (!HexParse.TryParseHex(dtc.Dtc, out uint dtcValue))
            {
                builder.AddError(StringTable.elh(), StringTable.elf() + label + StringTable.eli() + dtc.Dtc + StringTable.dsh());
            }
            else
            {
                if (dtcValue > MaxDtcCode)
                {
                    builder.AddError(StringTable.elh(), StringTable.elf() + label + StringTable.elj() + dtcValue.ToString(StringTable.elk()) + StringTable.ell());
                }

                if (dtcValue == 0)
                {
                    builder.AddWarning(StringTable.elh(), StringTable.elf() + label + StringTable.elm());
                }

                if (!seenDtcs.Add(dtcValue))
                {
                    builder.AddError(StringTable.elh(), $"{StringTable.eln()}{dtcValue.ToString(StringTable.elo())}{StringTable.elp()}{label}{StringTable.dsh()}");
                }
            }

            // The aging threshold may be zero, but the debounce and confirmation thresholds must
            // be at least 1.
            if (dtc.AgingThreshold < 0)
            {
                builder.AddError(StringTable.elq(), StringTable.elf() + label + StringTable.elr());
            }

            if (dtc.DebounceThreshold <= 0)
            {
                builder.AddError(StringTable.els(), StringTable.elf() + label + StringTable.elt());
            }

            if (dtc.ConfirmationThreshold <= 0)
            {
                builder.AddError(StringTable.elu(), StringTable.elf() + label + StringTable.elv());
            }

            // The block id must fit in 16 bits, from 0 through 0xFFFF.
            if (dtc.NvMBlockId is < 0 or > 0xFFFF)
            {
                builder.AddError(StringTable.elw(), StringTable.elf() + label + StringTable.elx());
            }
        }

        // Memory size must be positive. When it is, having more entries than slots is only a
        // warning, for example 10 entries with size 8.
        if (config.PrimaryMemorySize <= 0)
        {
            builder.AddError(StringTable.ely(), StringTable.elz());
        }
        else if (config.Dtcs.Count > config.PrimaryMemorySize)
        {
            builder.AddWarning(StringTable.ely(), $"{config.Dtcs.Count}{StringTable.ema()}{config.PrimaryMemorySize}{StringTable.emb()}");
        }

        // Zero or negative cycles are an error only while aging is enabled.
        if (config is { AgingEnabled: true, DefaultAgingCycles: <= 0 })
        {
            builder.AddError(StringTable.emc(), StringTable.emd());
        }

        ValidateDidList(StringTable.eme(), config.FreezeFrameEnabled, config.FreezeFrameDids, builder);
        ValidateDidList(StringTable.emf(), config.SnapshotEnabled, config.SnapshotDids, builder);

        // An entry that asks for freeze frames while the global switch is off gets only a warning.
        if (config.Dtcs.Any(d => d.FreezeFrameEnabled) && !config.FreezeFrameEnabled)
        {
            builder.AddWarning(StringTable.emg(), StringTable.emh());
        }

        if (config.Dtcs.Any(d => d.SnapshotEnabled) && !config.SnapshotEnabled)
        {
            builder.AddWarning(StringTable.emi(), StringTable.emj());
        }

        return builder.Build();
    }

    /// <summary>
    /// Does nothing when the list is disabled. A parse error adds that one error and stops. An
    /// empty list is a warning, and each id above 0xFFFF adds its own error, so one list can report
    /// several.
    /// </summary>
    private static void ValidateDidList(string category, bool enabled, string rawList, ConfigValidationBuilder builder)
    {
        if (!enabled)
        {
            return;
        }

        IReadOnlyList<uint> dids = HexParse.ParseHexList(rawList, out string? error);
        if (error is not null)
        {
            builder.AddError(category, error);
            return;
        }

        if (dids.Count == 0)
        {
            builder.AddWarning(category, category + StringTable.emk());
        }

        foreach (uint id in dids.Where(v => v > 0xFFFF))
        {
            builder.AddError(category, $"{StringTable.eml()}{id.ToString(StringTable.elk())}{StringTable.emm()}");
        }
    }
}
