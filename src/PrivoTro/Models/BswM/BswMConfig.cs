using System.ComponentModel;
using PrivoTro.Models.Common;

namespace PrivoTro.Models.BswM;

/// <summary>Request source exposed to BswM rules.</summary>
public sealed class BswMRequestSource
{
    public string Name { get; set; } = "RequestSource_Ecu";

    /// <summary>
    /// A copy is returned so that edits to a cloned config do not alter the source instance.
    /// </summary>
    public BswMRequestSource Clone() => new() { Name = Name };
}

/// <summary>An action list executed by BswM.</summary>
public sealed class BswMActionList
{
    public string Name { get; set; } = "ActionList_Startup";

    /// <summary>
    /// Free text, such as "ComM_Startup:Conservative" in the default configuration; its format is
    /// not parsed here.
    /// </summary>
    public string Actions { get; set; } = string.Empty;

    /// <summary>
    /// ComM user index associated with this action list.
    /// Defaults to <c>-1</c> (no ComM relationship).
    /// </summary>
    public int ComMUser { get; set; } = -1;

    /// <summary>ComM channel id associated with this action list; cross-checked against the NM channel count.</summary>
    public int ComMChannel { get; set; } = -1;

    public BswMActionList Clone() => new()
    {
        Name = Name,
        Actions = Actions,
        ComMUser = ComMUser,
        ComMChannel = ComMChannel
    };
}

/// <summary>A BswM rule.</summary>
public sealed class BswMRule
{
    public string Name { get; set; } = "Rule_RunMode";

    public BswMMode Mode { get; set; } = BswMMode.Run;

    /// <summary>
    /// Holds an action list name by string, as in the defaults; renaming an action list does not
    /// update the rules that reference it.
    /// </summary>
    public string TrueActionList { get; set; } = string.Empty;

    /// <summary>The action list run when the rule evaluates false, by name; empty for none.</summary>
    public string FalseActionList { get; set; } = string.Empty;

    public string Source { get; set; } = string.Empty;

    /// <summary>Integer condition value stored with the rule.</summary>
    public int ConditionValue { get; set; }

    /// <summary>Integer priority. Defaults to <c>0</c>.</summary>
    public int Priority { get; set; }

    public BswMRule Clone() => new()
    {
        Name = Name,
        Mode = Mode,
        TrueActionList = TrueActionList,
        FalseActionList = FalseActionList,
        Source = Source,
        ConditionValue = ConditionValue,
        Priority = Priority
    };
}

/// <summary>Behavioral Mode Manager configuration.</summary>
public sealed class BswMConfig
{
    public BindingList<BswMRequestSource> Sources { get; } = new();

    public BindingList<BswMActionList> ActionLists { get; } = new();

    public BindingList<BswMRule> Rules { get; } = new();

    public string InitialActionList { get; set; } = string.Empty;

    /// <summary>
    /// The collections are get-only, so the object initializer calls Add on each list rather than
    /// replacing it. The default rules link to the default action lists by name.
    /// </summary>
    public static BswMConfig CreateDefault() => new()
    {
        Sources = { new BswMRequestSource { Name = "RequestSource_EcuM" }, new BswMRequestSource { Name = "RequestSource_Ecu" } },
        ActionLists = { new BswMActionList { Name = "ActionList_Startup", Actions = "ComM_Startup:Conservative" }, new BswMActionList { Name = "ActionList_Shutdown", Actions = "ComM_Shutdown:Conservative" } },
        Rules = { new BswMRule { Name = "Rule_Startup", Mode = BswMMode.Run, TrueActionList = "ActionList_Startup" }, new BswMRule { Name = "Rule_Shutdown", Mode = BswMMode.Shutdown, TrueActionList = "ActionList_Shutdown" } }
    };

    /// <summary>
    /// Each element is copied through its Clone method, so the result shares no mutable items with
    /// the source. New properties must be added to each Clone method as well.
    /// </summary>
    public BswMConfig CloneConfig()
    {
        BswMConfig result = new() { InitialActionList = InitialActionList };
        foreach (var source in Sources)
        {
            result.Sources.Add(source.Clone());
        }
        foreach (var actionList in ActionLists)
        {
            result.ActionLists.Add(actionList.Clone());
        }

        foreach (var rule in Rules)
        {
            result.Rules.Add(rule.Clone());
        }

        return result;
    }

    public ConfigValidation Validate() => new BswMConfigValidator().Validate(this);
}
