/*
 * Checks a BswM configuration and returns a ConfigValidation built from the errors and warnings
 * collected along the way. Validate first requires at least one ActionList and one Rule, then
 * checks the names of Sources, ActionLists and Rules. It then resolves each rule's ActionList and
 * Source references, and the initial ActionList, against trimmed, case-insensitive name sets.
 * Finally it range-checks the numeric fields. Problems with the data are reported rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivoTro.Models.Common;

namespace PrivoTro.Models.BswM;

/// <summary>BswM configuration validator.</summary>
public sealed class BswMConfigValidator
{
    public ConfigValidation Validate(BswMConfig model)
    {
        // Only a null model throws; every other problem becomes an error or warning in the
        // builder.
        ArgumentNullException.ThrowIfNull(model);
        var builder = new ConfigValidationBuilder();
        if (model.ActionLists.Count == 0) builder.AddError("BswM_ActionListsRequired", "至少需要一个 ActionList。");
        if (model.Rules.Count == 0) builder.AddError("BswM_RulesRequired", "至少需要一条 BswM Rule。");

        ValidateNamedCollection(builder, "BswM_Source", model.Sources.Select(x => x.Name), "BswM Request Source");
        ValidateNamedCollection(builder, "BswM_ActionList", model.ActionLists.Select(x => x.Name), "BswM ActionList");
        ValidateNamedCollection(builder, "BswM_Rule", model.Rules.Select(x => x.Name), "BswM Rule");
        // Names are trimmed and compared ignoring case, so a reference " main " resolves to an
        // ActionList named "Main".
        var actionListNameSet = new HashSet<string>(model.ActionLists.Select(x => x.Name?.Trim() ?? string.Empty), StringComparer.OrdinalIgnoreCase);
        foreach (var actionList in model.ActionLists)
        {
            if (string.IsNullOrWhiteSpace(actionList.Actions))
                builder.AddWarning("BswM_ActionListActionsEmpty", $"ActionList \"{DisplayName(actionList.Name)}\" 动作为空。");
        }
        var sourceReferenceSet = new HashSet<string>(model.Sources.Select(x => x.Name?.Trim() ?? string.Empty), StringComparer.OrdinalIgnoreCase);
        foreach (var rule in model.Rules)
        {
            if (string.IsNullOrWhiteSpace(rule.TrueActionList))
                builder.AddError("BswM_RuleActionListMissing", $"Rule \"{DisplayName(rule.Name)}\" 未配置 ActionList。");
            else if (!actionListNameSet.Contains(rule.TrueActionList.Trim()))
                builder.AddError("BswM_RuleActionListMissing", $"Rule \"{DisplayName(rule.Name)}\" 引用不存在的 ActionList \"{rule.TrueActionList.Trim()}\"。");
            // Source is optional here: a blank Source skips the lookup, whereas a blank
            // TrueActionList is an error.
            if (!string.IsNullOrWhiteSpace(rule.Source) && !sourceReferenceSet.Contains(rule.Source.Trim()))
                builder.AddError("BswM_RuleSourceMissing", $"Rule \"{DisplayName(rule.Name)}\" 引用不存在的 Source \"{rule.Source.Trim()}\"。");
            // ConditionValue and Priority must fit in one byte, so 255 passes and 256 or -1 is an
            // error.
            if (rule.ConditionValue < 0 || rule.ConditionValue > 0xFF)
                builder.AddError("BswM_RuleConditionInvalid", $"Rule \"{DisplayName(rule.Name)}\" 条件值必须在 0-255。");
            if (rule.Priority < 0 || rule.Priority > 0xFF)
                builder.AddError("BswM_RulePriorityInvalid", $"Rule \"{DisplayName(rule.Name)}\" 优先级必须在 0-255。");
        }
        if (!string.IsNullOrWhiteSpace(model.InitialActionList) && !actionListNameSet.Contains(model.InitialActionList.Trim()))
            builder.AddError("BswM_InitialActionListMissing", $"Initial ActionList \"{model.InitialActionList.Trim()}\" 不存在。");
        foreach (var actionList in model.ActionLists)
        {
            // -1 is accepted in addition to 0-255, so ComMUser -1 passes while -2 or 256 is
            // reported.
            if (actionList.ComMUser is < -1 or > 0xFF)
                builder.AddError("BswM_ActionListComMUserInvalid", $"ActionList \"{DisplayName(actionList.Name)}\" ComMUser 必须在 -1 或 0-255。");
            if (actionList.ComMChannel is < -1 or > 0xFF)
                builder.AddError("BswM_ActionListComMChannelInvalid", $"ActionList \"{DisplayName(actionList.Name)}\" ComMChannel 必须在 -1 或 0-255。");
        }
        return builder.Build();
    }

    /// <summary>
    /// A blank name is reported and skipped. Unrecommended characters only warn. Trimmed names are
    /// compared ignoring case, so "Foo" and " foo" are duplicates. Each name is also mapped to
    /// display plus ConfigNaming.ToIdentifierName and compared ordinally, so two names that map to
    /// the same identifier are reported as a conflict.
    /// </summary>
    private static IReadOnlyCollection<string> ValidateNamedCollection(ConfigValidationBuilder builder, string prefix, IEnumerable<string> names, string display)
    {
        var seenNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var generatedNameSet = new HashSet<string>(StringComparer.Ordinal);
        foreach (var item in names)
        {
            var canonical = DisplayName(item);
            if (string.IsNullOrWhiteSpace(item))
            {
                builder.AddError(prefix + "_NameInvalid", "名称不能为空: " + prefix.ToLowerInvariant() + "。");
                continue;
            }
            if (!ConfigNaming.IsValidIdentifier(item.Trim()))
                builder.AddWarning(prefix + "_NameInvalid", prefix + " 名称 \"" + canonical + "\" 包含不推荐字符，生成标识符可能不一致。");
            if (!seenNames.Add(canonical))
                builder.AddError(prefix + "_NameInvalid", "名称重复: " + prefix.ToLowerInvariant() + " \"" + canonical + "\"。");
            var generated = display + ConfigNaming.ToIdentifierName(item);
            if (!generatedNameSet.Add(generated))
                builder.AddError(prefix + "_NameInvalid", prefix + " 名称 \"" + canonical + "\" 生成标识符与其他名称冲突: " + prefix.ToLowerInvariant() + " \"" + generated + "\"。");
        }
        return generatedNameSet;
    }

    private static string DisplayName(string name)
    {
        // Used only for messages and duplicate comparison, so blank names appear as a placeholder.
        return string.IsNullOrWhiteSpace(name) ? "<空>" : name.Trim();
    }
}
