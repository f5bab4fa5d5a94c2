/*
 * Main application window. It hosts nine workspace tabs that share one ProjectContext, sends
 * File-menu commands to whichever tab is selected, and keeps a status line built from that tab's
 * last result. The constructor runs in a fixed order: InitializeComponent creates the controls,
 * BuildWorkspaces creates the panels and tab pages, BuildMenus wires the handlers,
 * ApplyConfiguration and ApplyTheme fill in text and colours, and ApplyLockState(true) disables
 * the content until the authentication gate unlocks it. As IAuthApplicationHost, the form lets
 * that gate lock and unlock it, prompt the user and write status text. Configuration and panel
 * status subscriptions made while building are removed again in OnFormClosing.
 */
namespace App.Dialogs;

using App.Dbc;
using App.Localization;
using App.Views.BswM;
using PrineTec.Auth;
using PrineTec.Auth.Abstractions;
using PrineTec.Auth.Integration;
using PrivoTro.Models;
using Generator.Ui;
using PrineTec.Auth.Utilities;

public class MainForm : Form, IAuthApplicationHost
{
    /// <summary>
    /// Shared context handed to every panel and dialog. It supplies configuration, logging,
    /// authentication, generation results and the network database read for the status line.
    /// </summary>
    private readonly ProjectContext application;
    private TabControl mainTabControl = null!;
    private GenerationPanel generationPanel = null!;
    private LinNetworkPage linNetworkPage = null!;
    private CodeGenerationPanel codeGenerationPanel = null!;
    private TimingModule timingModule = null!;
    private InterruptModule interruptModule = null!;
    private NvMBlockGridPanel nvmBlockGridPanel = null!;
    private EcuMSettingsPage ecuMSettingsPage = null!;
    private BswMConfigPanel bswMConfigPanel = null!;
    private NmConfigPage nmConfigPage = null!;
    private global::System.ComponentModel.IContainer components = null!;
    private MenuStrip menuStrip = null!;
    private ToolStripMenuItem fileMenu = null!;
    private ToolStripMenuItem newMenuItem = null!;
    private ToolStripMenuItem openMenuItem = null!;
    private ToolStripMenuItem saveMenuItem = null!;
    private ToolStripMenuItem generateMenuItem = null!;
    private ToolStripMenuItem settingsMenuItem = null!;
    private ToolStripMenuItem signInMenuItem = null!;
    private ToolStripMenuItem exitMenuItem = null!;
    private ToolStripMenuItem helpMenu = null!;
    private ToolStripMenuItem documentationMenuItem = null!;
    private ToolStripMenuItem releaseNotesMenuItem = null!;
    private ToolStripMenuItem softwareLicensingMenuItem = null!;
    private ToolStripMenuItem aboutMenuItem = null!;
    private ToolStripMenuItem shortcutsMenuItem = null!;
    private ToolStripMenuItem provideFeedbackMenuItem = null!;
    private ToolStripMenuItem websiteMenuItem = null!;
    private ToolStripMenuItem requestCustomSoftwareMenuItem = null!;
    private Panel startupPanel = null!;
    private TableLayoutPanel startupLayout = null!;
    private PictureBox logoPictureBox = null!;
    private Label productNameLabel = null!;
    private Label productVersionLabel = null!;
    private Label configurationNameLabel = null!;
    private LinkLabel websiteLinkLabel = null!;
    private Panel contentPanel = null!;
    private StatusStrip statusStrip = null!;
    private ToolStripStatusLabel statusLabel = null!;
    /// <summary>
    /// Starts true to match the ApplyLockState(true, null) call in the constructor.
    /// StartAuthentication passes the current value to the auth gate.
    /// </summary>
    private bool applicationIsLocked = true;

    /// <summary>
    /// InitializeComponent must run first because every later step touches its controls.
    /// BuildWorkspaces must come before ApplyTheme so the panels exist to be themed. The Maximized
    /// assignment runs after WindowHelper.Restore, so it overrides any window state Restore
    /// applied.
    /// </summary>
    public MainForm(ProjectContext application)
    {
        this.application = application;
        this.InitializeComponent();
        UiSpacing.UseScaleFont(this.Font);
        WindowHelper.Restore(this);
        this.WindowState = FormWindowState.Maximized;
        this.application.AppIcon.ApplyTo(this);
        ImageLoader.Configure(this.logoPictureBox, this, this.application.Logging);
        ImageLoader.Configure(this.websiteLinkLabel, this, this.application.Logging);
        this.BuildWorkspaces();
        this.BuildMenus();
        this.ApplyConfiguration();
        this.ApplyTheme();
        this.ApplyLockState(true, null);
        // Subscribed last, after the form is fully built, and removed in OnFormClosing.
        this.application.Configuration.ConfigurationChanged += this.OnConfigurationChanged;
    }

    /// <summary>
    /// Maps the selected tab index to the panel that receives File-menu commands. Index 0, -1 (no
    /// selection) and a null tab control all fall to generationPanel. For example, index 2 gives
    /// codeGenerationPanel.
    /// </summary>
    private IGenerationCommands? ActiveWorkspace => this.mainTabControl?.SelectedIndex switch
    {
        1 => this.linNetworkPage,
        2 => this.codeGenerationPanel,
        3 => this.timingModule,
        4 => this.interruptModule,
        5 => this.nvmBlockGridPanel,
        6 => this.ecuMSettingsPage,
        7 => this.bswMConfigPanel,
        8 => this.nmConfigPage,
        _ => this.generationPanel
    };

    /// <summary>
    /// Same index mapping as ActiveWorkspace, except that indices 0 and 2 give null.
    /// OnPanelStatusChanged relies on that null to fall through to its generation-panel branch.
    /// </summary>
    private ConfigPanelBase? ActiveModuleWorkspace => this.mainTabControl?.SelectedIndex switch
    {
        1 => this.linNetworkPage,
        3 => this.timingModule,
        4 => this.interruptModule,
        5 => this.nvmBlockGridPanel,
        6 => this.ecuMSettingsPage,
        7 => this.bswMConfigPanel,
        8 => this.nmConfigPage,
        _ => null
    };

    /// <summary>
    /// The seven module panels. Nulls are filtered out so the loops that use this list are harmless
    /// before BuildWorkspaces has run. The generation and code generation panels are not in this
    /// list and are handled one by one wherever it is used.
    /// </summary>
    private IEnumerable<ConfigPanelBase> ModuleWorkspaces => new ConfigPanelBase?[] { this.linNetworkPage, this.timingModule, this.interruptModule, this.nvmBlockGridPanel, this.ecuMSettingsPage, this.bswMConfigPanel, this.nmConfigPage }
        .Where(workspace => workspace is not null)
        .Cast<ConfigPanelBase>();

    /// <summary>
    /// Every handler is detached before application.Close, so status or configuration events raised
    /// while the context shuts down no longer reach this form.
    /// </summary>
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        this.application.Configuration.ConfigurationChanged -= this.OnConfigurationChanged;
        if (this.generationPanel is not null)
        {
            this.generationPanel.RemoveStatusChanged(this.OnPanelStatusChanged);
        }

        if (this.codeGenerationPanel is not null)
        {
            this.codeGenerationPanel.RemoveStatusChanged(this.OnPanelStatusChanged);
        }

        foreach (var workspace in this.ModuleWorkspaces)
        {
            workspace.RemoveStatusChanged(this.OnPanelStatusChanged);
        }

        this.application.Close();
        base.OnFormClosing(e);
    }

    /// <summary>
    /// Each panel subscribes to status changes before its first LoadFromNetwork, so status raised
    /// by the initial load reaches OnPanelStatusChanged. Clearing contentPanel first leaves only
    /// the tab control inside it.
    /// </summary>
    private void BuildWorkspaces()
    {
        this.contentPanel.Controls.Clear();
        this.generationPanel = new GenerationPanel(this.application) { Dock = DockStyle.Fill };
        this.generationPanel.AddStatusChanged(this.OnPanelStatusChanged);
        this.codeGenerationPanel = new CodeGenerationPanel(this.application) { Dock = DockStyle.Fill };
        this.codeGenerationPanel.AddStatusChanged(this.OnPanelStatusChanged);
        this.linNetworkPage = new LinNetworkPage(this.application) { Dock = DockStyle.Fill };
        this.timingModule = new TimingModule(this.application) { Dock = DockStyle.Fill };
        this.interruptModule = new InterruptModule(this.application) { Dock = DockStyle.Fill };
        this.nvmBlockGridPanel = new NvMBlockGridPanel(this.application) { Dock = DockStyle.Fill };
        this.ecuMSettingsPage = new EcuMSettingsPage(this.application) { Dock = DockStyle.Fill };
        this.bswMConfigPanel = new BswMConfigPanel(this.application) { Dock = DockStyle.Fill };
        this.nmConfigPage = new NmConfigPage(this.application) { Dock = DockStyle.Fill };

        foreach (var workspace in this.ModuleWorkspaces)
        {
            workspace.AddStatusChanged(this.OnPanelStatusChanged);
        }

        // Tab pages are created in a different order from the one they are added in. This title
        // string is also the status fallback that OnPanelStatusChanged shows for tab 2 when no
        // bootloader result exists.
        var codeGenerationTab = new TabPage(StringTable.CachedText1049()) { Padding = UiSpacing.Pad(4) };
        codeGenerationTab.Controls.Add(this.codeGenerationPanel);
        var generationTab = new TabPage(StringTable.CachedText1050()) { Padding = UiSpacing.Pad(4) };
        generationTab.Controls.Add(this.generationPanel);
        var linNetworkTab = new TabPage(StringTable.CachedText1051()) { Padding = UiSpacing.Pad(4) };
        linNetworkTab.Controls.Add(this.linNetworkPage);
        var timingTab = new TabPage(StringTable.CachedText1052()) { Padding = UiSpacing.Pad(4) };
        timingTab.Controls.Add(this.timingModule);
        var interruptTab = new TabPage(StringTable.CachedText1053()) { Padding = UiSpacing.Pad(4) };
        interruptTab.Controls.Add(this.interruptModule);
        var nvmBlockTab = new TabPage(StringTable.CachedText1054()) { Padding = UiSpacing.Pad(4) };
        nvmBlockTab.Controls.Add(this.nvmBlockGridPanel);
        var ecuMTab = new TabPage(StringTable.CachedText1055()) { Padding = UiSpacing.Pad(4) };
        ecuMTab.Controls.Add(this.ecuMSettingsPage);
        var bswMTab = new TabPage(StringTable.CachedText1056()) { Padding = UiSpacing.Pad(4) };
        bswMTab.Controls.Add(this.bswMConfigPanel);
        var nmTab = new TabPage(StringTable.CachedText1057()) { Padding = UiSpacing.Pad(4) };
        nmTab.Controls.Add(this.nmConfigPage);

        // The order of these Add calls sets the tab indices that ActiveWorkspace,
        // ActiveModuleWorkspace and OnPanelStatusChanged compare against. Reordering them means
        // updating those switches and the literal 2.
        this.mainTabControl = new TabControl { Dock = DockStyle.Fill };
        this.mainTabControl.TabPages.Add(generationTab);
        this.mainTabControl.TabPages.Add(linNetworkTab);
        this.mainTabControl.TabPages.Add(codeGenerationTab);
        this.mainTabControl.TabPages.Add(timingTab);
        this.mainTabControl.TabPages.Add(interruptTab);
        this.mainTabControl.TabPages.Add(nvmBlockTab);
        this.mainTabControl.TabPages.Add(ecuMTab);
        this.mainTabControl.TabPages.Add(bswMTab);
        this.mainTabControl.TabPages.Add(nmTab);
        // Attached only after all nine pages are added, so the handler only ever works against the
        // complete page set.
        this.mainTabControl.SelectedIndexChanged += this.MainTabControlSelectedIndexChanged;
        this.contentPanel.Controls.Add(this.mainTabControl);
        // Loading runs after the tab control is placed in contentPanel, so every panel is already
        // parented when it fills itself.
        this.generationPanel.LoadFromNetwork();
        this.codeGenerationPanel.LoadFromNetwork();

        foreach (var workspace in this.ModuleWorkspaces)
        {
            workspace.LoadFromNetwork();
        }
    }

    /// <summary>
    /// Called once from the constructor. A second call would attach every handler twice and run
    /// each command twice per click.
    /// </summary>
    private void BuildMenus()
    {
        this.newMenuItem.Click += this.NewMenuItem_Click;
        this.openMenuItem.Click += this.OpenMenuItem_Click;
        this.saveMenuItem.Click += this.SaveMenuItem_Click;
        this.generateMenuItem.Click += this.GenerateMenuItem_Click;
        this.settingsMenuItem.Click += this.SettingsMenuItem_Click;
        this.signInMenuItem.Click += this.SignInMenuItem_Click;
        this.exitMenuItem.Click += this.ExitMenuItem_Click;
        this.documentationMenuItem.Click += this.DocumentationMenuItem_Click;
        this.releaseNotesMenuItem.Click += this.ReleaseNotesMenuItem_Click;
        this.softwareLicensingMenuItem.Click += this.SoftwareLicensingMenuItem_Click;
        this.aboutMenuItem.Click += this.AboutMenuItem_Click;
        this.shortcutsMenuItem.Click += this.ShortcutsMenuItem_Click;
        this.provideFeedbackMenuItem.Click += this.ProvideFeedbackMenuItem_Click;
        this.websiteMenuItem.Click += this.WebsiteMenuItem_Click;
        this.requestCustomSoftwareMenuItem.Click += this.RequestCustomSoftwareMenuItem_Click;
    }

    /// <summary>
    /// Reads Current afresh on each call, so it also serves to refresh after a configuration
    /// change. The version and configuration labels are a localized prefix followed by the raw
    /// value. The window title is replaced by the tool name, overriding the text set in
    /// InitializeComponent.
    /// </summary>
    private void ApplyConfiguration()
    {
        var configuration = this.application.Configuration.Current;
        this.logoPictureBox.Image = this.application.Logo.Load();
        this.productNameLabel.Text = configuration.ToolName;
        this.productVersionLabel.Text = StringTable.CachedText1058() + configuration.Version;
        this.configurationNameLabel.Text = StringTable.CachedText1059() + configuration.ConfigurationName;
        this.Text = configuration.ToolName;
    }

    /// <summary>
    /// Themes the form first, then lets each panel apply its own theme. The null-conditional calls
    /// keep this safe before the panels exist.
    /// </summary>
    private void ApplyTheme()
    {
        ThemeManager.Apply(this, this.application.Configuration.Current.Theme);
        this.generationPanel?.ApplyTheme();
        this.codeGenerationPanel?.ApplyTheme();

        foreach (var workspace in this.ModuleWorkspaces)
        {
            workspace.ApplyTheme();
        }
    }

    /// <summary>
    /// Scope is a flag set, so a single event can carry both Appearance and Workspace, and then
    /// both blocks run in this order.
    /// </summary>
    private void OnConfigurationChanged(object? sender, ConfigurationChangeEventArgs e)
    {
        if (e.Scope.HasFlag(ConfigurationChangeScope.Appearance))
        {
            this.ApplyConfiguration();
            this.ApplyTheme();
        }

        if (e.Scope.HasFlag(ConfigurationChangeScope.Workspace))
        {
            this.generationPanel?.LoadFromNetwork();
            this.codeGenerationPanel?.LoadFromNetwork();

            foreach (var workspace in this.ModuleWorkspaces)
            {
                workspace.LoadFromNetwork();
            }
        }
    }

    /// <summary>
    /// The sender is ignored, so the status always describes the selected tab, not the panel that
    /// raised the event. Tab 2 reads the bootloader result. A module tab reads its own LastResult.
    /// Every other index combines the code generation and network database results.
    /// </summary>
    private void OnPanelStatusChanged(object? sender, EventArgs e)
    {
        if (this.mainTabControl?.SelectedIndex == 2)
        {
            var bootloaderResult = this.application.BootloaderGeneration.LastResult;
            // Uses the first message here, whereas the tab-0 branch below uses the last one. A
            // result with status S and messages [a, b] shows S's text, the separator and then a.
            var bootloaderMessage = bootloaderResult?.Messages.FirstOrDefault();
            var bootloaderText = bootloaderResult is null ? StringTable.CachedText1049() : bootloaderResult.Status.ToStatusText();
            this.SetStatusText(bootloaderMessage is null ? bootloaderText : bootloaderText + StringTable.CachedText722() + bootloaderMessage);

            return;
        }

        if (this.ActiveModuleWorkspace is { } activeWorkspace)
        {
            var activeResult = activeWorkspace.LastResult;
            var activeMessage = activeResult?.Messages.FirstOrDefault();
            // With no result yet, the text is the module name plus a fixed suffix, with no detail
            // appended.
            var activeText = activeResult is null ? activeWorkspace.ModuleName + StringTable.CachedText1060() : activeResult.Status.ToStatusText();
            this.SetStatusText(activeMessage is null ? activeText : activeText + StringTable.CachedText722() + activeMessage);

            return;
        }

        var networkStatus = this.application.NetworkDatabase.Status;
        var codeGenerationStatus = this.application.CodeGeneration.LastResult?.Status;
        var networkMessage = this.application.NetworkDatabase.Messages.LastOrDefault()?.Text;
        var codeGenerationMessage = this.application.CodeGeneration.LastResult?.Messages.LastOrDefault();
        // Code generation status wins over network status. If code generation has a result but no
        // messages, the detail still falls back to the last network message. With no code
        // generation result at all, both parts come from the network database.
        var primaryText = codeGenerationStatus?.ToStatusText() ?? networkStatus.ToStatusText();
        var detailText = codeGenerationMessage ?? networkMessage;
        this.SetStatusText(detailText is null ? primaryText : primaryText + StringTable.CachedText722() + detailText);
    }

    /// <summary>
    /// Nothing happens unless the dialog returns OK. Unlike OnConfigurationChanged, the theme is
    /// applied before the labels here, and all panels are reloaded unconditionally.
    /// </summary>
    private void OpenSettings()
    {
        using var dialog = new SettingsDialog(this.application);
        if (dialog.ShowDialog(this) == DialogResult.OK)
        {
            this.ApplyTheme();
            this.ApplyConfiguration();
            this.generationPanel?.LoadFromNetwork();
            this.codeGenerationPanel?.LoadFromNetwork();

            foreach (var workspace in this.ModuleWorkspaces)
            {
                workspace.LoadFromNetwork();
            }

            this.SetStatusText(StringTable.CachedText1061());
        }
    }

    /// <summary>
    /// Modal and owned by this form. The using statement disposes the dialog once ShowDialog
    /// returns.
    /// </summary>
    private void ShowDocument(string title, string fileName)
    {
        using var dialog = new TextViewerDialog(this.application, title, fileName);
        _ = dialog.ShowDialog(this);
    }

    private void ShowAbout()
    {
        using var dialog = new AboutDialog(this.application);
        _ = dialog.ShowDialog(this);
    }

    private void ShowShortcuts()
    {
        using var dialog = new ShortcutsDialog(this.application);
        _ = dialog.ShowDialog(this);
    }

    /// <summary>
    /// A log entry is written only when TryOpenUrl reports success, so failed attempts leave no log
    /// line.
    /// </summary>
    private void OpenLink(string url, string description)
    {
        if (InputValidator.TryOpenUrl(url, this))
        {
            this.application.Logging.Log($"{StringTable.CachedText1062()}{description}{StringTable.CachedText1063()}{url}{StringTable.CachedText37()}");
        }
    }

    /// <summary>
    /// Public because the auth gate receives it as a status callback. Refresh repaints the strip at
    /// once, so the text shows even if the UI thread stays busy afterwards.
    /// </summary>
    public void SetStatusText(string text)
    {
        this.statusLabel.Text = text;
        this.statusStrip.Refresh();
    }

    private void OpenFeedback()
    {
        // Hands over the icon-applying method as a delegate together with this form as owner.
        this.application.Feedback.ShowDialog(this, this.application.AppIcon.ApplyTo);
    }

    private void OpenCustomSoftwareRequest()
    {
        this.application.CustomSoftwareRequest.ShowDialog(this, this.application.AppIcon.ApplyTo);
    }

    /// <summary>
    /// Disposes the designer container. The panels and tab pages are child controls and are
    /// disposed through base.Dispose.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components is not null)
        {
            this.components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Creates and arranges the controls inside SuspendLayout and ResumeLayout pairs. Docking is
    /// resolved in reverse order of the Controls.Add calls, so menuStrip takes the top, statusStrip
    /// the bottom, startupPanel sits under the menu and contentPanel fills what is left. The
    /// website and custom-software items are right-aligned on the menu bar. The logo spans all four
    /// rows of the first column, beside the three labels and the link.
    /// </summary>
    private void InitializeComponent()
    {
        this.menuStrip = new MenuStrip();
        this.fileMenu = new ToolStripMenuItem();
        this.newMenuItem = new ToolStripMenuItem();
        this.openMenuItem = new ToolStripMenuItem();
        this.saveMenuItem = new ToolStripMenuItem();
        this.generateMenuItem = new ToolStripMenuItem();
        this.settingsMenuItem = new ToolStripMenuItem();
        this.signInMenuItem = new ToolStripMenuItem();
        this.exitMenuItem = new ToolStripMenuItem();
        this.helpMenu = new ToolStripMenuItem();
        this.documentationMenuItem = new ToolStripMenuItem();
        this.releaseNotesMenuItem = new ToolStripMenuItem();
        this.softwareLicensingMenuItem = new ToolStripMenuItem();
        this.aboutMenuItem = new ToolStripMenuItem();
        this.shortcutsMenuItem = new ToolStripMenuItem();
        this.provideFeedbackMenuItem = new ToolStripMenuItem();
        this.websiteMenuItem = new ToolStripMenuItem();
        this.requestCustomSoftwareMenuItem = new ToolStripMenuItem();
        this.startupPanel = new Panel();
        this.startupLayout = new TableLayoutPanel();
        this.logoPictureBox = new PictureBox();
        this.productNameLabel = new Label();
        this.productVersionLabel = new Label();
        this.configurationNameLabel = new Label();
        this.websiteLinkLabel = new LinkLabel();
        this.contentPanel = new Panel();
        this.statusStrip = new StatusStrip();
        this.statusLabel = new ToolStripStatusLabel();
        this.menuStrip.SuspendLayout();
        this.startupPanel.SuspendLayout();
        this.startupLayout.SuspendLayout();
        ((global::System.ComponentModel.ISupportInitialize)this.logoPictureBox).BeginInit();
        this.statusStrip.SuspendLayout();
        this.SuspendLayout();
        // 
        // fileMenu
        // 
        this.fileMenu.DropDownItems.AddRange([this.newMenuItem, this.openMenuItem, this.saveMenuItem, this.generateMenuItem, new ToolStripSeparator(), this.settingsMenuItem, this.signInMenuItem, this.exitMenuItem]);
        this.fileMenu.Name = StringTable.CachedText1064();
        this.fileMenu.Text = StringTable.CachedText1065();
        // 
        // newMenuItem
        // 
        this.newMenuItem.Name = StringTable.CachedText1066();
        this.newMenuItem.ShortcutKeys = Keys.Control | Keys.N;
        this.newMenuItem.Text = StringTable.CachedText1067();
        // 
        // openMenuItem
        // 
        this.openMenuItem.Name = StringTable.CachedText1068();
        this.openMenuItem.ShortcutKeys = Keys.Control | Keys.O;
        this.openMenuItem.Text = StringTable.CachedText1069();
        // 
        // saveMenuItem
        // 
        this.saveMenuItem.Name = StringTable.CachedText1070();
        this.saveMenuItem.ShortcutKeys = Keys.Control | Keys.S;
        this.saveMenuItem.Text = StringTable.CachedText1071();
        // 
        // generateMenuItem
        // 
        this.generateMenuItem.Name = StringTable.CachedText1072();
        this.generateMenuItem.Text = StringTable.CachedText1073();
        // 
        // settingsMenuItem
        // 
        this.settingsMenuItem.Name = StringTable.CachedText1074();
        this.settingsMenuItem.Text = StringTable.CachedText1075();
        // 
        // signInMenuItem
        // 
        this.signInMenuItem.Name = StringTable.CachedText1076();
        this.signInMenuItem.Text = StringTable.CachedText1077();
        // 
        // exitMenuItem
        // 
        this.exitMenuItem.Name = StringTable.CachedText1078();
        this.exitMenuItem.Text = StringTable.CachedText1079();
        // 
        // helpMenu
        // 
        this.helpMenu.DropDownItems.AddRange([this.documentationMenuItem, this.releaseNotesMenuItem, this.softwareLicensingMenuItem, new ToolStripSeparator(), this.aboutMenuItem, this.shortcutsMenuItem, this.provideFeedbackMenuItem]);
        this.helpMenu.Name = StringTable.CachedText1080();
        this.helpMenu.Text = StringTable.CachedText1081();
        // 
        // releaseNotesMenuItem
        // 
        this.releaseNotesMenuItem.Name = StringTable.CachedText1082();
        this.releaseNotesMenuItem.Text = StringTable.CachedText1083();
        // 
        // documentationMenuItem
        // 
        this.documentationMenuItem.Name = StringTable.CachedText1084();
        this.documentationMenuItem.Text = StringTable.CachedText1085();
        // 
        // softwareLicensingMenuItem
        // 
        this.softwareLicensingMenuItem.Name = StringTable.CachedText1086();
        this.softwareLicensingMenuItem.Text = StringTable.CachedText1087();
        // 
        // aboutMenuItem
        // 
        this.aboutMenuItem.Name = StringTable.CachedText1088();
        this.aboutMenuItem.Text = StringTable.CachedText1089();
        // 
        // shortcutsMenuItem
        // 
        this.shortcutsMenuItem.Name = StringTable.CachedText1090();
        this.shortcutsMenuItem.Text = StringTable.CachedText1091();
        // 
        // provideFeedbackMenuItem
        // 
        this.provideFeedbackMenuItem.Name = StringTable.CachedText1092();
        this.provideFeedbackMenuItem.Text = StringTable.CachedText1093();
        // 
        // websiteMenuItem
        // 
        this.websiteMenuItem.Name = StringTable.CachedText1094();
        this.websiteMenuItem.Alignment = ToolStripItemAlignment.Right;
        this.websiteMenuItem.Text = StringTable.CachedText1095();
        // 
        // requestCustomSoftwareMenuItem
        // 
        this.requestCustomSoftwareMenuItem.Name = StringTable.CachedText1096();
        this.requestCustomSoftwareMenuItem.Alignment = ToolStripItemAlignment.Right;
        this.requestCustomSoftwareMenuItem.Text = StringTable.CachedText1097();
        // 
        // menuStrip
        // 
        this.menuStrip.Items.AddRange([this.fileMenu, this.helpMenu, this.websiteMenuItem, this.requestCustomSoftwareMenuItem]);
        this.menuStrip.Dock = DockStyle.Top;
        this.menuStrip.Name = StringTable.CachedText1098();
        this.menuStrip.TabIndex = 0;
        // 
        // startupPanel
        // 
        this.startupPanel.Controls.Add(this.startupLayout);
        this.startupPanel.Dock = DockStyle.Top;
        this.startupPanel.Name = StringTable.CachedText1099();
        this.startupPanel.Padding = UiSpacing.Pad(12);
        this.startupPanel.TabIndex = 1;
        // 
        // startupLayout
        // 
        this.startupLayout.ColumnCount = 2;
        this.startupLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        this.startupLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        this.startupLayout.Controls.Add(this.logoPictureBox, 0, 0);
        this.startupLayout.Controls.Add(this.productNameLabel, 1, 0);
        this.startupLayout.Controls.Add(this.productVersionLabel, 1, 1);
        this.startupLayout.Controls.Add(this.configurationNameLabel, 1, 2);
        this.startupLayout.Controls.Add(this.websiteLinkLabel, 1, 3);
        this.startupLayout.Dock = DockStyle.Fill;
        this.startupLayout.Name = StringTable.CachedText150();
        this.startupLayout.RowCount = 4;
        this.startupLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        this.startupLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        this.startupLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        this.startupLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        this.startupLayout.SetRowSpan(this.logoPictureBox, 4);
        // 
        // logoPictureBox
        // 
        this.logoPictureBox.Dock = DockStyle.Fill;
        this.logoPictureBox.Name = StringTable.CachedText1100();
        this.logoPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
        this.logoPictureBox.TabIndex = 0;
        this.logoPictureBox.TabStop = false;
        // 
        // productNameLabel
        // 
        this.productNameLabel.AutoSize = false;
        this.productNameLabel.Dock = DockStyle.Fill;
        this.productNameLabel.Margin = UiSpacing.Scale(8, 0, 0, 0);
        this.productNameLabel.Name = StringTable.CachedText1101();
        this.productNameLabel.Tag = StringTable.CachedText127();
        this.productNameLabel.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // productVersionLabel
        // 
        this.productVersionLabel.AutoSize = false;
        this.productVersionLabel.Dock = DockStyle.Fill;
        this.productVersionLabel.Margin = UiSpacing.Scale(8, 0, 0, 0);
        this.productVersionLabel.Name = StringTable.CachedText1102();
        this.productVersionLabel.Tag = StringTable.CachedText128();
        this.productVersionLabel.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // configurationNameLabel
        // 
        this.configurationNameLabel.AutoSize = false;
        this.configurationNameLabel.Dock = DockStyle.Fill;
        this.configurationNameLabel.Margin = UiSpacing.Scale(8, 0, 0, 0);
        this.configurationNameLabel.Name = StringTable.CachedText1103();
        this.configurationNameLabel.Tag = StringTable.CachedText128();
        this.configurationNameLabel.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // websiteLinkLabel
        // 
        this.websiteLinkLabel.AutoSize = false;
        this.websiteLinkLabel.Dock = DockStyle.Fill;
        this.websiteLinkLabel.Margin = UiSpacing.Scale(8, 0, 0, 0);
        this.websiteLinkLabel.Name = StringTable.CachedText1104();
        this.websiteLinkLabel.TabStop = true;
        this.websiteLinkLabel.Tag = StringTable.CachedText126();
        this.websiteLinkLabel.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // contentPanel
        // 
        this.contentPanel.Dock = DockStyle.Fill;
        this.contentPanel.Name = StringTable.CachedText1105();
        this.contentPanel.Padding = UiSpacing.Pad(12);
        this.contentPanel.TabIndex = 2;
        // 
        // statusStrip
        // 
        this.statusStrip.Items.AddRange([this.statusLabel]);
        this.statusStrip.Dock = DockStyle.Bottom;
        this.statusStrip.Name = StringTable.CachedText1106();
        this.statusStrip.TabIndex = 3;
        this.statusStrip.SizingGrip = false;
        // 
        // statusLabel
        // 
        this.statusLabel.Name = StringTable.CachedText1107();
        this.statusLabel.Spring = true;
        this.statusLabel.Text = StringTable.CachedText1108();
        // 
        // MainForm
        // 
        this.AutoScaleDimensions = new SizeF(7F, 15F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(984, 561);
        this.Controls.Add(this.contentPanel);
        this.Controls.Add(this.startupPanel);
        this.Controls.Add(this.statusStrip);
        this.Controls.Add(this.menuStrip);
        this.MainMenuStrip = this.menuStrip;
        this.MinimumSize = new Size(800, 500);
        this.Name = StringTable.CachedText1109();
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Text = StringTable.CachedText33();
        this.menuStrip.ResumeLayout(false);
        this.menuStrip.PerformLayout();
        this.startupPanel.ResumeLayout(false);
        this.startupLayout.ResumeLayout(false);
        this.startupLayout.PerformLayout();
        this.startupPanel.PerformLayout();
        ((global::System.ComponentModel.ISupportInitialize)this.logoPictureBox).EndInit();
        this.statusStrip.ResumeLayout(false);
        this.statusStrip.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    /// <summary>
    /// The form itself is the owner for dialogs the auth layer shows.
    /// </summary>
    public IWin32Window GetDialogOwner() => this;

    /// <summary>
    /// The session has ended: another user takes over, or the window locks and, when offered,
    /// sign-in starts again.
    /// </summary>
    public void ExitForExpiredSession(bool offerAutomaticSessionStart, AuthUser? replacementUser)
    {
        // The window is locked exactly when no replacement user exists. With a replacement, it
        // unlocks and the status shows that user.
        this.ApplyLockState(replacementUser is null, replacementUser);
        // Sign-in restarts only when the window stayed locked and the caller offered it.
        if (replacementUser is null && offerAutomaticSessionStart)
        {
            this.StartAuthentication();
        }
    }

    /// <summary>
    /// Asks whether the signed-in user wants to sign in again; No gives no reason.
    /// </summary>
    public string? PromptForReauthenticationReason(AuthUser user) =>
        MessageBox.Show(this, this.FormatUserDescription(user), this.signInMenuItem.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes
            ? this.signInMenuItem.Text
            : null;

    /// <summary>
    /// Shown by ApplyLockState whenever the window is locked.
    /// </summary>
    public string LockedStatusMessage => StringTable.CachedText1110();

    /// <summary>
    /// Used both as the unlocked status text and as the message body in
    /// PromptForReauthenticationReason.
    /// </summary>
    public string FormatUserDescription(AuthUser user) => $"{StringTable.CachedText1111()}{user.Name}{StringTable.CachedText245()}{user.Company}{StringTable.CachedText450()}";

    /// <summary>
    /// base.OnShown runs first so other Shown handlers fire before the await. The form stays locked
    /// from the constructor until ApplyLockState is called with false. Status updates during
    /// startup go through SetStatusText.
    /// </summary>
    protected override async void OnShown(EventArgs e)
    {
        base.OnShown(e);
        await AuthApplicationGate.AuthorizeStartupAsync(
            this,
            this.application.Auth,
            this.SetStatusText,
            CancellationToken.None);
    }

    /// <summary>
    /// Also used by the auth gate. In the File menu, only settings, sign-in and exit stay enabled
    /// while locked. Separators are skipped, and the Help menu and the right-aligned items are
    /// never touched. When the window is unlocked without a user, the current status text is left
    /// as it is.
    /// </summary>
    public void ApplyLockState(
        bool isLocked,
        AuthUser? user)
    {
        this.applicationIsLocked = isLocked;
        this.contentPanel.Enabled = !isLocked;
        foreach (ToolStripItem item in this.fileMenu.DropDownItems)
        {
            if (item is ToolStripSeparator)
            {
                continue;
            }

            if (item == this.settingsMenuItem || item == this.signInMenuItem || item == this.exitMenuItem)
            {
                item.Enabled = true;
            }
            else
            {
                item.Enabled = !isLocked;
            }
        }

        this.signInMenuItem.Enabled = true;
        this.exitMenuItem.Enabled = true;
        if (isLocked)
        {
            this.SetStatusText(this.LockedStatusMessage);
        }
        else if (user is not null)
        {
            this.SetStatusText(this.FormatUserDescription(user));
        }
    }

    /// <summary>
    /// Passes the current lock flag, so the gate can tell a first sign-in from a sign-in made while
    /// already unlocked.
    /// </summary>
    private async void StartAuthentication()
    {
        await AuthApplicationGate.StartAuthenticateAsync(
            this,
            this.application.Auth,
            this.applicationIsLocked,
            CancellationToken.None);
    }

    /// <summary>
    /// On every tab change, the code generation panel refreshes its selection, then the status line
    /// is recomputed for the newly selected tab.
    /// </summary>
    private void MainTabControlSelectedIndexChanged(object? sender, EventArgs e)
    {
        this.codeGenerationPanel.RefreshSelection();
        this.OnPanelStatusChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// New, Open, Save and Generate all go to ActiveWorkspace, so on tab 0 or an unknown index they
    /// act on the generation panel.
    /// </summary>
    private void NewMenuItem_Click(object? sender, EventArgs e) => this.ActiveWorkspace?.NewConfiguration();

    private void OpenMenuItem_Click(object? sender, EventArgs e) => this.ActiveWorkspace?.OpenFile();

    private void SaveMenuItem_Click(object? sender, EventArgs e) => this.ActiveWorkspace?.SaveConfiguration();

    private void GenerateMenuItem_Click(object? sender, EventArgs e) => this.ActiveWorkspace?.RunCodeGeneration();

    private void SettingsMenuItem_Click(object? sender, EventArgs e) => this.OpenSettings();

    private void SignInMenuItem_Click(object? sender, EventArgs e) => this.StartAuthentication();

    private void ExitMenuItem_Click(object? sender, EventArgs e) => this.Close();

    /// <summary>
    /// Each help document passes its menu text as the viewer title plus a file name from the string
    /// table.
    /// </summary>
    private void DocumentationMenuItem_Click(object? sender, EventArgs e) => this.ShowDocument(StringTable.CachedText1085(), StringTable.CachedText1112());

    private void ReleaseNotesMenuItem_Click(object? sender, EventArgs e) => this.ShowDocument(StringTable.CachedText1083(), StringTable.CachedText1113());

    private void SoftwareLicensingMenuItem_Click(object? sender, EventArgs e) => this.ShowDocument(StringTable.CachedText1087(), StringTable.CachedText1114());

    private void AboutMenuItem_Click(object? sender, EventArgs e) => this.ShowAbout();

    private void ShortcutsMenuItem_Click(object? sender, EventArgs e) => this.ShowShortcuts();

    private void ProvideFeedbackMenuItem_Click(object? sender, EventArgs e) => this.OpenFeedback();

    /// <summary>
    /// The URL and the log description both come from the string table. OpenLink logs only a
    /// successful open.
    /// </summary>
    private void WebsiteMenuItem_Click(object? sender, EventArgs e) => this.OpenLink(StringTable.CachedText1115(), StringTable.CachedText1116());

    private void RequestCustomSoftwareMenuItem_Click(object? sender, EventArgs e) => this.OpenCustomSoftwareRequest();
}
