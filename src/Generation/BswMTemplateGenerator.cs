/*
 * Turns a BswM configuration into named text blocks and boolean flags, then passes them with the
 * configuration's validation result to the inherited template generation step. Sources, action
 * lists and rules each get sequential zero-based indices, so the emitted index tables depend on
 * list order. Rules are reordered by priority before indexing. A rule's source reference is
 * emitted only when it matches a declared source. Otherwise a fallback text is used. The presence
 * flags mirror the cases where placeholders fall back to default text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using App.Localization;
using Configuration;
using PrivoTro.Models.BswM;
using PrivoTro.Models.Common;

namespace Generation;

/// <summary>
///     Generates the BswM linker configuration: request source, action list and rule state indices,
///     action list runtime code and the rule configuration table.
/// </summary>
internal sealed class BswMTemplateGenerator : TemplateGeneratorBase
{
    public override string TemplateFolderName => StringTable.CachedText693();

    protected override string Category => StringTable.CachedText693();

    protected override string ModuleDisplayName => StringTable.CachedText693();

    /// <summary>
    /// Validation runs here but its result is not checked; it is handed on together with the
    /// placeholders and flags, and the optional override is passed through unchanged.
    /// </summary>
    public GeneratedOutput Generate(BswMConfig config, string? templateRootOverride = null)
    {
        ArgumentNullException.ThrowIfNull(config, StringTable.CachedText217());

        var validation = config.Validate();

        return Generate(
            validation,
            BuildPlaceholders(config),
            BuildPresenceFlags(config),
            templateRootOverride);
    }

    private static Dictionary<string, string> BuildPlaceholders(BswMConfig config)
    {
        var requestStateSb = new StringBuilder();
        // Indices follow the order of config.Sources: the first source gets 0, the second 1, and
        // so on.
        ushort sourceIndex = 0;

        foreach (var src in config.Sources)
        {
            // The ",-28" format left-aligns the key in a 28-character column so the "=" signs line
            // up for keys up to that length.
            requestStateSb.AppendLine(
                $"    [{StringTable.CachedText784() + ConfigNaming.ToIdentifierName(src.Name),-28}] = {sourceIndex},");
            sourceIndex++;
        }

        var alStateSb = new StringBuilder();
        var alRuntimeSb = new StringBuilder();
        ushort actionListIndex = 0;

        foreach (var al in config.ActionLists)
        {
            var actionListId = ConfigNaming.ToIdentifierName(al.Name);

            alStateSb.AppendLine(
                $"    [{StringTable.CachedText786() + actionListId,-28}] = {actionListIndex},");

            // A negative value means the entry is omitted: ComMUser -1 emits nothing, while 0
            // emits a line with value 0.
            if (al.ComMUser >= 0)
                alStateSb.AppendLine(
                    $"    [{StringTable.CachedText786() + actionListId + StringTable.CachedText2874(),-28}] = {al.ComMUser},");
            if (al.ComMChannel >= 0)
                alStateSb.AppendLine(
                    $"    [{StringTable.CachedText786() + actionListId + StringTable.CachedText2875(),-28}] = {al.ComMChannel},");

            alRuntimeSb.AppendLine($"{StringTable.CachedText2876()}{actionListId}{StringTable.CachedText2877()}");
            // Each action list always gets its opening and closing lines; a blank action text gets
            // a single fallback body line instead of nothing.
            var actionLines = ParseActionLines(al.Actions);
            if (actionLines.Count == 0)
                alRuntimeSb.AppendLine(StringTable.CachedText2878());
            else
                foreach (var action in actionLines)
                    alRuntimeSb.AppendLine($"    {action}");

            alRuntimeSb.AppendLine(StringTable.CachedText2880());
            alRuntimeSb.AppendLine();

            actionListIndex++;
        }

        // Rules are sorted by raw priority, with ties kept in declaration order. For example,
        // A(2), B(1), C(2) becomes B, A, C, so B gets rule index 0, A gets 1 and C gets 2.
        var ruleOrdered = config.Rules
            .Select((rule, idx) => (rule, idx))
            .OrderBy(static t => t.rule.Priority)
            .ThenBy(static t => t.idx)
            .Select(static t => t.rule)
            .ToList();

        // The set holds source names in the same prefixed, identifier-normalised form used for the
        // request-source keys, so a rule's source can be matched exactly with ordinal comparison.
        var validSources = new HashSet<string>(
            config.Sources.Select(static s => StringTable.CachedText784() + ConfigNaming.ToIdentifierName(s.Name)),
            StringComparer.Ordinal);

        var ruleStateSb = new StringBuilder();
        var ruleConfigSb = new StringBuilder();
        ushort ruleIndex = 0;

        foreach (var rule in ruleOrdered)
        {
            var ruleId = StringTable.CachedText788() + ConfigNaming.ToIdentifierName(rule.Name);
            ruleStateSb.AppendLine(
                $"    [{ruleId,-28}] = {ruleIndex},");

            var alRef = ConfigNaming.ToIdentifierName(rule.TrueActionList);
            // This default stays in place when the rule's source is blank or names no declared
            // source.
            var srcRef = StringTable.CachedText2881();
            if (!string.IsNullOrWhiteSpace(rule.Source))
            {
                var candidateSrc = StringTable.CachedText784() + ConfigNaming.ToIdentifierName(rule.Source);
                if (validSources.Contains(candidateSrc))
                    srcRef = candidateSrc;
            }

            // Only the emitted values are clamped to 0–255; for example, 300 becomes 255 and -5
            // becomes 0. Sorting used the unclamped priority, so priorities 256 and 300 both print
            // 255 but keep their relative order.
            var condVal = Math.Clamp(rule.ConditionValue, 0, 255);
            var prio = Math.Clamp(rule.Priority, 0, 255);

            ruleConfigSb.AppendLine(
                $"{StringTable.CachedText1800()}{ruleId}{StringTable.CachedText1414()}{FormatMode(rule.Mode)}{StringTable.CachedText2882()}{alRef}{StringTable.CachedText1414()}{srcRef}{StringTable.CachedText1414()}{condVal}{StringTable.CachedText1801()}{prio}{StringTable.CachedText1802()}");

            ruleIndex++;
        }

        // A set initial action list is wrapped in surrounding text; otherwise a fixed fallback
        // text is used, which matches the presence flag built below.
        var initialActionListText = !string.IsNullOrWhiteSpace(config.InitialActionList)
            ? StringTable.CachedText2884() +
              ConfigNaming.ToIdentifierName(config.InitialActionList) + StringTable.CachedText2885()
            : StringTable.CachedText2883();
        // Counts use invariant culture so the digits never depend on the machine locale. Trailing
        // newlines are trimmed so each block ends without a line break. Only the request-source
        // block has a fallback text when empty; the other blocks may be empty strings.
        return new Dictionary<string, string>(StringComparer.Ordinal)
        {
            [StringTable.CachedText2886()] = config.Sources.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
            [StringTable.CachedText2638()] = config.ActionLists.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
            [StringTable.CachedText2637()] = config.Rules.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),

            [StringTable.CachedText2887()] = requestStateSb.Length > 0
                ? requestStateSb.ToString().TrimEnd('\r', '\n')
                : StringTable.CachedText2888(),
            [StringTable.CachedText2889()] = alStateSb.ToString()
                .TrimEnd('\r', '\n'),
            [StringTable.CachedText2890()] = ruleStateSb.ToString()
                .TrimEnd('\r', '\n'),
            [StringTable.CachedText2891()] = alRuntimeSb.ToString()
                .TrimEnd('\r', '\n'),
            [StringTable.CachedText2892()] = ruleConfigSb.ToString()
                .TrimEnd('\r', '\n'),
            [StringTable.CachedText2893()] = initialActionListText
        };
    }

    private static Dictionary<string, bool> BuildPresenceFlags(BswMConfig config)
    {
        return new Dictionary<string, bool>(StringComparer.Ordinal)
        {
            [StringTable.CachedText2894()] = config.Sources.Count > 0,
            [StringTable.CachedText2895()] = !string.IsNullOrWhiteSpace(config.InitialActionList)
        };
    }

    /// <summary>
    /// Any mode other than Startup or Shutdown maps to the third text.
    /// </summary>
    private static string FormatMode(BswMMode mode)
    {
        return mode switch
        {
            BswMMode.Startup => StringTable.CachedText2896(),
            BswMMode.Shutdown => StringTable.CachedText2897(),
            _ => StringTable.CachedText2898()
        };
    }

    /// <summary>
    /// First replaces one string-table sequence with another, then splits on newlines and
    /// semicolons. Each fragment ending in "}" is kept as is; every other fragment gets a
    /// terminator appended. For example, "a(); b()\n{x}" yields "a()" and "b()", each with the
    /// terminator added, and "{x}" unchanged.
    /// </summary>
    private static List<string> ParseActionLines(string actions)
    {
        if (string.IsNullOrWhiteSpace(actions))
            return [];

        var normalized = actions.Replace(StringTable.CachedText1803(), StringTable.CachedText107());
        var fragments = normalized.Split(new[] { '\n', ';' }, StringSplitOptions.RemoveEmptyEntries);
        var result = new List<string>(fragments.Length);

        foreach (var fragment in fragments)
        {
            var trimmed = fragment.Trim();
            // RemoveEmptyEntries drops only zero-length pieces, so fragments made only of
            // whitespace are skipped here after trimming.
            if (trimmed.Length == 0)
                continue;

            result.Add(trimmed.EndsWith('}') || trimmed.EndsWith(';')
                ? trimmed
                : trimmed + StringTable.CachedText2306());
        }

        return result;
    }
}
