using App.Localization;
using PrivoTro.Models.Common;

namespace PrivoTro.Models.Dem;

/// <summary>
/// Collects every problem in a fault-event setup instead of stopping at the first, so one pass
/// reports all errors and warnings together.
/// </summary>
public sealed class DemConfigValidator
{
    public const int MaxEvents = 255;

    public const uint MaxDtcCode = 0xFFFFFF;

    public ConfigValidation Validate(DemConfig r)
    {
        ArgumentNullException.ThrowIfNull(r, StringTable.dzf());

        ConfigValidationBuilder b = new();

        if (r.Dtcs.Count == 0)
        {
            b.AddError(StringTable.eky(), StringTable.ekz());
        }
        else if (r.Dtcs.Count > MaxEvents)
        {
            b.AddError(StringTable.eky(), $"{r.Dtcs.Count}{StringTable.ela()}{MaxEvents}{StringTable.elb()}");
        }

        // Names clash case-insensitively, so "Overheat" and "overheat" count as duplicates; blank
        // names all share one placeholder label, so a second blank name also reports as a
        // duplicate.
        HashSet<string> seenNames = new(StringComparer.OrdinalIgnoreCase);
        HashSet<uint> seenDtcs = [];
        HashSet<string> seenEnumerators = new(StringComparer.Ordinal);

        foreach (DemDtc d in r.Dtcs)
        {
            string label = string.IsNullOrWhiteSpace(d.EventName) ? StringTable.edm() : d.EventName.Trim();

            if (string.IsNullOrWhiteSpace(d.EventName))
            {
                b.AddError(StringTable.elc(), StringTable.eld());
            }
            else if (!ConfigNaming.IsValidIdentifier(d.EventName.Trim()))
            {
                b.AddWarning(StringTable.elc(), StringTable.edp() + label + StringTable.edq());
            }

            if (!seenNames.Add(label))
            {
                b.AddError(StringTable.elc(), StringTable.ele() + label + StringTable.dsh());
            }

            // Two distinct names can map to the same identifier, so generated enumerators are
            // checked separately and ordinally.
            string enumerator = ConfigNaming.ToIdentifierName(d.EventName);

            if (!seenEnumerators.Add(enumerator))
            {
                b.AddError(StringTable.elc(), $"{StringTable.elf()}{label}{StringTable.elg()}{enumerator}{StringTable.dsh()}");
            }

            // Range, zero and duplicate checks run only on a code that parsed; an unparsable code
            // adds just the parse error.
            if (!HexParse.TryParseHex(d.Dtc, out uint dtcValue))
            {
                b.AddError(StringTable.elh(), StringTable.elf() + label + StringTable.eli() + d.Dtc + StringTable.dsh());
            }
            else
            {
                // The ceiling 0xFFFFFF keeps a code within three bytes, so 0x1000000 is rejected
                // while 0xFFFFFF passes.
                if (dtcValue > MaxDtcCode)
                {
                    b.AddError(StringTable.elh(), StringTable.elf() + label + StringTable.elj() + dtcValue.ToString(StringTable.elk()) + StringTable.ell());
                }

                if (dtcValue == 0)
                {
                    b.AddWarning(StringTable.elh(), StringTable.elf() + label + StringTable.elm());
                }

                // Duplicates compare parsed values, so differently written forms of the same
                // number still collide.
                if (!seenDtcs.Add(dtcValue))
                {
                    b.AddError(StringTable.elh(), $"{StringTable.eln()}{dtcValue.ToString(StringTable.elo())}{StringTable.elp()}{label}{StringTable.dsh()}");
                }
            }

            if (d.AgingThreshold < 0)
            {
                b.AddError(StringTable.elq(), StringTable.elf() + label + StringTable.elr());
            }

            if (d.DebounceThreshold <= 0)
            {
                b.AddError(StringTable.els(), StringTable.elf() + label + StringTable.elt());
            }

            if (d.ConfirmationThreshold <= 0)
            {
                b.AddError(StringTable.elu(), StringTable.elf() + label + StringTable.elv());
            }

            // Block ids must fit in 16 bits: 0 through 65535.
            if (d.NvMBlockId is < 0 or > 0xFFFF)
            {
                b.AddError(StringTable.elw(), StringTable.elf() + label + StringTable.elx());
            }
        }

        if (r.PrimaryMemorySize <= 0)
        {
            b.AddError(StringTable.ely(), StringTable.elz());
        }
        else if (r.Dtcs.Count > r.PrimaryMemorySize)
        {
            b.AddWarning(StringTable.ely(), $"{r.Dtcs.Count}{StringTable.ema()}{r.PrimaryMemorySize}{StringTable.emb()}");
        }

        if (r is { AgingEnabled: true, DefaultAgingCycles: <= 0 })
        {
            b.AddError(StringTable.emc(), StringTable.emd());
        }

        Validate(StringTable.eme(), r.FreezeFrameEnabled, r.FreezeFrameDids, b);
        Validate(StringTable.emf(), r.SnapshotEnabled, r.SnapshotDids, b);

        // A per-event freeze-frame request is ignored while the global switch is off, so this is
        // flagged rather than failed.
        if (r.Dtcs.Any(d => d.FreezeFrameEnabled) && !r.FreezeFrameEnabled)
        {
            b.AddWarning(StringTable.emg(), StringTable.emh());
        }

        if (r.Dtcs.Any(d => d.SnapshotEnabled) && !r.SnapshotEnabled)
        {
            b.AddWarning(StringTable.emi(), StringTable.emj());
        }

        return b.Build();
    }

    /// <summary>
    /// Checks one identifier list only when its feature is enabled; a parse error ends the check so
    /// range checks never see a partial list.
    /// </summary>
    private static void Validate(string category, bool enabled, string rawList, ConfigValidationBuilder b)
    {
        if (!enabled)
        {
            return;
        }

        IReadOnlyList<uint> dids = HexParse.ParseHexList(rawList, out string? error);
        if (error is not null)
        {
            b.AddError(category, error);
            return;
        }

        if (dids.Count == 0)
        {
            b.AddWarning(category, category + StringTable.emk());
        }

        // Each identifier above 0xFFFF is reported on its own, so a list with two oversized
        // entries gives two errors.
        foreach (uint id in dids.Where(v => v > 0xFFFF))
        {
            b.AddError(category, $"{StringTable.eml()}{id.ToString(StringTable.elk())}{StringTable.emm()}");
        }
    }
}
