using App.Dialogs;
using Generator.Ui;

namespace App.Views.BswM;

/// <summary>
/// The Interrupt tab: a module page with no model or generator of its own yet.
/// </summary>
public sealed class InterruptModule : ConfigPanelBase
{
    public InterruptModule(ProjectContext context)
        : base(context, null)
    {
        BuildUi();
    }

    public override string ModuleName => "Interrupt";
}
