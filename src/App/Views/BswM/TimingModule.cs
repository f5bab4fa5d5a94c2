using App.Dialogs;
using Generator.Ui;

namespace App.Views.BswM;

/// <summary>
/// The Timing tab: a module page with no model or generator of its own yet.
/// </summary>
public sealed class TimingModule : ConfigPanelBase
{
    public TimingModule(ProjectContext context)
        : base(context, null)
    {
        BuildUi();
    }

    public override string ModuleName => "Timing";
}
