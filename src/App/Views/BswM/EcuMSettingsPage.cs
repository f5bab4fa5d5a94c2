/*
 * Provides an editor page for the EcuM settings of the current generation context: a bound grid of
 * wakeup sources with add and remove buttons, above a two-column table of state flags, shutdown
 * target, minimum run time and callback names. The constructor stores the generation context
 * before calling BuildUi, because every member reaches the settings through it.
 * LoadControlsFromNetwork copies the model into the controls, and SaveControlsToNetwork copies
 * them back. Grid edits, adds and removals act directly on the model's wakeup source list, while
 * the other fields change only when they are saved.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using App.Dialogs;
using PrivoTro.Models.EcuM;
using Generator.Ui;
using PrineTec.Auth.Utilities;

namespace App.Views.BswM;

/// <summary>
/// Editor for the <see cref="EcuMConfig"/> of the EcuM generation: a grid of wakeup sources and the
/// state, shutdown and callback settings.
/// </summary>
public sealed class EcuMSettingsPage : ConfigPanelBase
{
    private readonly EcuMGenerationContext _generation;
    private DataGridView _sourcesGrid = null!;
    private CheckBox _runState = null!;
    private CheckBox _sleepState = null!;
    private CheckBox _shutdownState = null!;
    private CheckBox _postRunState = null!;
    private CheckBox _wakeupValidation = null!;
    private ComboBox _shutdownTarget = null!;
    private NumericUpDown _runMinimumTime = null!;
    private TextBox _startupCallback = null!;
    private TextBox _shutdownCallback = null!;

    public EcuMSettingsPage(ProjectContext context)
        : base(context, context.EcuMGeneration)
    {
        _generation = context.EcuMGeneration;
        BuildUi();
    }

    /// <summary>
    /// Reads the generation context on every access, so once ResetConfig assigns a new config
    /// object, later loads and saves use that object.
    /// </summary>
    private EcuMConfig Config => _generation.Config;

    protected override void BuildLayout(Panel panel)
    {
        // Rows can't be added from the grid, so new sources come only from the Add Source button;
        // deleting a row removes its item from the bound list.
        _sourcesGrid = new DataGridView
        {
            Dock = DockStyle.Fill,
            AutoGenerateColumns = false,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = true,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
        };
        _sourcesGrid.Columns.Add(new DataGridViewTextBoxColumn
            { DataPropertyName = nameof(EcuMWakeupSource.Name), HeaderText = "Wakeup source", FillWeight = 130 });
        _sourcesGrid.Columns.Add(EnumBinding.CreateEnumColumn<EcuMWakeupBus>(nameof(EcuMWakeupSource.Source), "Bus", null, 80f));
        _sourcesGrid.Columns.Add(new DataGridViewCheckBoxColumn
            { DataPropertyName = nameof(EcuMWakeupSource.Enabled), HeaderText = "Enabled", FillWeight = 55 });
        _sourcesGrid.Columns.Add(new DataGridViewCheckBoxColumn
            { DataPropertyName = nameof(EcuMWakeupSource.ValidationRequired), HeaderText = "Validation", FillWeight = 55 });
        _sourcesGrid.Columns.Add(new DataGridViewTextBoxColumn
            { DataPropertyName = nameof(EcuMWakeupSource.ValidationTimeoutMs), HeaderText = "Validation timeout (ms)", FillWeight = 70 });

        var buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Margin = UiSpacing.Pad(0) };
        var addSource = new Button { Text = "Add Source", AutoSize = true };
        addSource.Click += (_, _) => Config.WakeupSources.Add(new EcuMWakeupSource { Name = NewEntryName("WakeupSource", Config.WakeupSources, source => source.Name) });
        var removeSource = new Button { Text = "Remove Source", AutoSize = true };
        removeSource.Click += (_, _) => RemoveSelectedSources();
        buttons.Controls.AddRange([addSource, removeSource]);

        var settings = new TableLayoutPanel
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            ColumnCount = 2,
            Margin = UiSpacing.Pad(0),
            Padding = UiSpacing.Scale(0, 8, 0, 0)
        };
        settings.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        settings.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        _runState = new CheckBox { AutoSize = true };
        _sleepState = new CheckBox { AutoSize = true };
        _shutdownState = new CheckBox { AutoSize = true };
        _postRunState = new CheckBox { AutoSize = true };
        _wakeupValidation = new CheckBox { AutoSize = true };
        _shutdownTarget = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        EnumBinding.FillComboBox<EcuMShutdownTarget>(_shutdownTarget);
        _runMinimumTime = new NumericUpDown { Minimum = 0, Maximum = 300000, Increment = 100 };
        _startupCallback = new TextBox();
        _shutdownCallback = new TextBox();
        AddSetting(settings, "RUN state", _runState);
        AddSetting(settings, "SLEEP state", _sleepState);
        AddSetting(settings, "SHUTDOWN state", _shutdownState);
        AddSetting(settings, "POST-RUN state", _postRunState);
        AddSetting(settings, "Wakeup validation", _wakeupValidation);
        AddSetting(settings, "Default shutdown target", _shutdownTarget);
        AddSetting(settings, "Minimum run time (ms)", _runMinimumTime);
        AddSetting(settings, "Startup callback", _startupCallback);
        AddSetting(settings, "Shutdown callback", _shutdownCallback);

        // Only the third row has a percentage size, so the grid takes all the height left over
        // after the label, buttons and settings table are sized to fit.
        var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 4, Margin = UiSpacing.Pad(0) };
        layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layout.Controls.Add(new Label { Text = "Wakeup sources:", AutoSize = true, Tag = "Bold", Margin = UiSpacing.Scale(0, 0, 0, 2) }, 0, 0);
        layout.Controls.Add(buttons, 0, 1);
        layout.Controls.Add(_sourcesGrid, 0, 2);
        layout.Controls.Add(settings, 0, 3);
        panel.Controls.Add(layout);
    }

    protected override void LoadControlsFromNetwork()
    {
        // Clearing the data source first makes the grid bind again even when the same list is
        // assigned, for example after a reset.
        _sourcesGrid.DataSource = null;
        _sourcesGrid.DataSource = Config.WakeupSources;
        _runState.Checked = Config.RunStateEnabled;
        _sleepState.Checked = Config.SleepStateEnabled;
        _shutdownState.Checked = Config.ShutdownStateEnabled;
        _postRunState.Checked = Config.PostRunStateEnabled;
        _wakeupValidation.Checked = Config.WakeupValidationEnabled;
        EnumBinding.SelectEnumValue(_shutdownTarget, Config.DefaultShutdownTarget);
        // Clamping keeps the value inside the control's 0 to 300000 range, which the control would
        // reject otherwise; for example, 500000 is shown as 300000 and -5 as 0.
        _runMinimumTime.Value = Math.Clamp(Config.RunMinimumTimeMs, 0, 300000);
        _startupCallback.Text = Config.StartupCallback;
        _shutdownCallback.Text = Config.ShutdownCallback;
    }

    protected override void SaveControlsToNetwork()
    {
        // A pending cell edit in the grid is committed before the Binding check, so it reaches the
        // source list even when the other fields are skipped.
        _sourcesGrid.EndEdit();
        if (Binding) return;
        Config.RunStateEnabled = _runState.Checked;
        Config.SleepStateEnabled = _sleepState.Checked;
        Config.ShutdownStateEnabled = _shutdownState.Checked;
        Config.PostRunStateEnabled = _postRunState.Checked;
        Config.WakeupValidationEnabled = _wakeupValidation.Checked;
        // Off is passed as the fallback value for the shutdown target.
        Config.DefaultShutdownTarget = EnumBinding.GetComboBoxValue(_shutdownTarget, EcuMShutdownTarget.Off);
        Config.RunMinimumTimeMs = (int)_runMinimumTime.Value;
        // Surrounding whitespace is not saved with the callback names.
        Config.StartupCallback = _startupCallback.Text.Trim();
        Config.ShutdownCallback = _shutdownCallback.Text.Trim();
    }

    protected override void ResetConfig() => _generation.Config = EcuMConfig.CreateDefault();

    protected override IList FreeVersionLimitedList => Config.WakeupSources;

    protected override string FreeVersionElementNoun => "wakeup sources";

    private void RemoveSelectedSources()
    {
        // Selected rows that have no bound source are skipped, and duplicates are removed. The
        // list is built in full before any removal, because removing items from the bound list
        // changes the grid's rows.
        var selected = _sourcesGrid.SelectedRows
            .Cast<DataGridViewRow>()
            .Select(row => row.DataBoundItem as EcuMWakeupSource)
            .Where(source => source is not null)
            .Cast<EcuMWakeupSource>()
            .Distinct()
            .ToList();
        foreach (var source in selected) Config.WakeupSources.Remove(source);
    }
}
