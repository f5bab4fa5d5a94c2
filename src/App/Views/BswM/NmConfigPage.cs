/*
 * Edits the NM configuration held by the project's NM generation context: a data-bound grid of bus
 * channels and a block of behavior settings. The constructor wires the page to that context, and
 * BuildLayout and BuildSettings create the controls. LoadControlsFromNetwork copies config values
 * into the controls and rebinds the grid, and SaveControlsToNetwork writes them back. Config is
 * read through the context on every access, so a config swapped in by ResetConfig is picked up on
 * the next load.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using App.Dialogs;
using PrivoTro.Models.Nm;
using Generator.Ui;
using PrineTec.Auth.Utilities;

namespace App.Views.BswM;

/// <summary>
/// Editor for the <see cref="NmConfig"/> of the NM generation: a grid of bus channels and the NM
/// behavior options. Backed by the shared, mutable <see cref="NmConfig"/>, so the editor and the
/// exporter see the same rows and values.
/// </summary>
public sealed class NmConfigPage : ConfigPanelBase
{
    /// <summary>
    /// The context is kept instead of the config itself, because ResetConfig replaces the config
    /// object inside it.
    /// </summary>
    private readonly NmGenerationContext _generation;
    /// <summary>
    /// These controls stay null until BuildLayout and BuildSettings assign them, so those must run
    /// before LoadControlsFromNetwork or SaveControlsToNetwork touch them.
    /// </summary>
    private DataGridView _channelsGrid = null!;
    private CheckBox _wakeupHandling = null!;
    private ComboBox _nodeReady = null!;
    private ComboBox _shutdown = null!;
    private NumericUpDown _messageTimeout = null!;
    private NumericUpDown _repeatMessage = null!;
    private NumericUpDown _waitBusSleep = null!;

    /// <summary>Initializes a new instance bound to the project context and its NM generation.</summary>
    /// <param name="context">Project context.</param>
    public NmConfigPage(ProjectContext context)
        : base(context, context.NmGeneration)
    {
        // Set before BuildUi, since anything it reaches that reads Config goes through this field.
        _generation = context.NmGeneration;
        BuildUi();
    }

    /// <summary>The active configuration (read from the generation context, not cached).</summary>
    private NmConfig Config => _generation.Config;

    /// <inheritdoc />
    protected override void BuildLayout(Panel panel)
    {
        // AllowUserToAddRows is false, so new rows come only from the Add Channel button.
        // AllowUserToDeleteRows is true, so the Delete key also removes rows.
        _channelsGrid = new DataGridView
        {
            Dock = DockStyle.Fill,
            AutoGenerateColumns = false,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = true,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
        };
        // Each DataPropertyName binds a column to an NmChannel property, and FillWeight sets the
        // relative share of the width.
        _channelsGrid.Columns.Add(new DataGridViewTextBoxColumn
            { DataPropertyName = nameof(NmChannel.Name), HeaderText = "Channel", FillWeight = 130 });
        _channelsGrid.Columns.Add(EnumBinding.CreateEnumColumn<NmBusType>(nameof(NmChannel.BusType), nameof(NmChannel.BusType), null, 80f));
        _channelsGrid.Columns.Add(new DataGridViewCheckBoxColumn
            { DataPropertyName = nameof(NmChannel.UsePn), HeaderText = "PN", FillWeight = 55 });
        _channelsGrid.Columns.Add(new DataGridViewCheckBoxColumn
            { DataPropertyName = nameof(NmChannel.WaitForBusSleep), HeaderText = "Wait bus sleep", FillWeight = 60 });
        _channelsGrid.Columns.Add(new DataGridViewTextBoxColumn
            { DataPropertyName = nameof(NmChannel.Id), HeaderText = "ID", FillWeight = 55 });
        _channelsGrid.Columns.Add(new DataGridViewTextBoxColumn
            { DataPropertyName = nameof(NmChannel.NodeId), HeaderText = "Node id", FillWeight = 55 });
        _channelsGrid.Columns.Add(new DataGridViewTextBoxColumn
            { DataPropertyName = nameof(NmChannel.VariableNode), HeaderText = "Variable node", FillWeight = 70 });

        var buttons = new FlowLayoutPanel
        {
            Dock = DockStyle.Top, AutoSize = true, Margin = UiSpacing.Pad(0)
        };
        var addChannel = new Button { Text = "Add Channel", AutoSize = true };
        // Adds to the bound list, not to the grid rows, because the grid is data-bound and cannot
        // add rows itself.
        addChannel.Click += (_, _) =>
            Config.Channels.Add(new NmChannel { Name = NewEntryName("ADD_CHANNEL", Config.Channels, channel => channel.Name) });
        var removeChannel = new Button { Text = "Remove Channel", AutoSize = true };
        removeChannel.Click += (_, _) => RemoveSelectedChannels();
        buttons.Controls.AddRange([addChannel, removeChannel]);

        var channelsHeader = new Label
        {
            Text = "Bus channels (one NM instance per channel):", AutoSize = true, Tag = "Bold",
            Margin = UiSpacing.Scale(0, 0, 0, 2)
        };

        var settings = BuildSettings();

        /* Header, buttons, grid (filling the remaining space) and settings, top-down */
        var layout = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 4,
            Margin = UiSpacing.Pad(0)
        };
        // These styles pair by index with the rows used in Controls.Add below. Only row 2, the
        // grid, has a Percent style, so it takes the leftover height while the other rows size to
        // their content.
        layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layout.Controls.Add(channelsHeader, 0, 0);
        layout.Controls.Add(buttons, 0, 1);
        layout.Controls.Add(_channelsGrid, 0, 2);
        layout.Controls.Add(settings, 0, 3);
        panel.Controls.Add(layout);
    }

    /// <summary>Builds the behavior block: a TableLayoutPanel of "Label | control" rows.</summary>
    private TableLayoutPanel BuildSettings()
    {
        // GrowAndShrink keeps the block at its content height, which the AutoSize row at the
        // bottom of the layout relies on.
        var settings = new TableLayoutPanel
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            ColumnCount = 2,
            Margin = UiSpacing.Pad(0),
            Padding = UiSpacing.Scale(0, 8, 0, 0)
        };
        // The label column sizes to its widest label, and the control column takes the rest.
        settings.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        settings.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        _wakeupHandling = new CheckBox { Text = "Enable wakeup handling", AutoSize = true };
        _nodeReady = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        // The item order is the contract with NmNodeReady. Load uses the enum's integer value as
        // SelectedIndex and Save casts the index back, so item n stands for the member with value
        // n. The stored value must lie within 0..2.
        _nodeReady.Items.AddRange(["End immediately", "No behavior", "Delay end NM"]);
        _shutdown = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        // Same index-to-enum mapping as the node-ready list, here for NmShutdown.
        _shutdown.Items.AddRange(["Send message", "Don't send message", "Send delayed"]);
        // The timeout has a minimum of 1 while the other two times allow 0, and LoadControlsFromNetwork
        // clamps to these same bounds.
        _messageTimeout = new NumericUpDown { Minimum = 1, Maximum = 300000, Increment = 100 };
        _repeatMessage = new NumericUpDown { Minimum = 0, Maximum = 300000, Increment = 100 };
        _waitBusSleep = new NumericUpDown { Minimum = 0, Maximum = 300000, Increment = 100 };
        AddSetting(settings, "Enable wakeup handling", _wakeupHandling);
        AddSetting(settings, "Behavior on 'node ready' trigger", _nodeReady);
        AddSetting(settings, "Shutdown behavior", _shutdown);
        AddSetting(settings, "Message timeout (ms)", _messageTimeout);
        AddSetting(settings, "Repeat message (ms)", _repeatMessage);
        AddSetting(settings, "Wait bus sleep (ms)", _waitBusSleep);
        return settings;
    }

    /// <inheritdoc />
    protected override void LoadControlsFromNetwork()
    {
        // Clearing the DataSource first forces the grid to rebuild its rows. This holds even when
        // Config.Channels is the same list as before, and it also attaches a new list after
        // ResetConfig.
        _channelsGrid.DataSource = null;
        _channelsGrid.DataSource = Config.Channels;
        _wakeupHandling.Checked = Config.WakeupHandlingEnabled;
        _nodeReady.SelectedIndex = (int)Config.NodeReadyBehavior;
        _shutdown.SelectedIndex = (int)Config.ShutdownBehavior;
        // NumericUpDown.Value rejects values outside Minimum..Maximum, so stored values are
        // clamped first. For example, a stored timeout of 0 shows as 1, and 500000 shows as
        // 300000.
        _messageTimeout.Value = Math.Clamp(Config.MessageTimeoutMs, 1, 300000);
        _repeatMessage.Value = Math.Clamp(Config.RepeatMessageMs, 0, 300000);
        _waitBusSleep.Value = Math.Clamp(Config.WaitBusSleepMs, 0, 300000);
    }

    /// <inheritdoc />
    protected override void SaveControlsToNetwork()
    {
        // Commits any cell still being edited into its bound NmChannel. This runs before the
        // Binding check, so grid edits are committed even when the rest of the save is skipped.
        _channelsGrid.EndEdit();
        if (Binding) return;
        Config.WakeupHandlingEnabled = _wakeupHandling.Checked;
        // With no item selected, SelectedIndex is -1, and Max turns that into 0, the first item.
        Config.NodeReadyBehavior = (NmNodeReady)Math.Max(0, _nodeReady.SelectedIndex);
        Config.ShutdownBehavior = (NmShutdown)Math.Max(0, _shutdown.SelectedIndex);
        // The control bounds keep the value within 1..300000, so the cast to int cannot overflow.
        Config.MessageTimeoutMs = (int)_messageTimeout.Value;
        Config.RepeatMessageMs = (int)_repeatMessage.Value;
        Config.WaitBusSleepMs = (int)_waitBusSleep.Value;
    }

    /// <inheritdoc />
    protected override void ResetConfig()
    {
        // A new object replaces the config, so anything holding the old NmConfig or its Channels
        // list keeps stale data until LoadControlsFromNetwork rebinds the grid.
        _generation.Config = NmConfig.CreateDefault();
    }

    /// <inheritdoc />
    protected override IList FreeVersionLimitedList => Config.Channels;

    /// <inheritdoc />
    protected override string FreeVersionElementNoun => "bus channels";

    /// <summary>
    /// Removes the channels behind the selected rows from the bound list, so the grid drops those
    /// rows once it reflects the list. Rows whose DataBoundItem is not an NmChannel are skipped,
    /// and Distinct removes each channel only once.
    /// </summary>
    private void RemoveSelectedChannels()
    {
        /* The selected DataGridViewRows carry the NmChannel as their DataBoundItem */
        var selected = _channelsGrid.SelectedRows
            .Cast<DataGridViewRow>()
            .Select(row => row.DataBoundItem as NmChannel)
            .Where(channel => channel is not null)
            .Cast<NmChannel>()
            .Distinct()
            .ToList();
        // ToList has already copied the selection, so removing channels here does not alter the
        // collection being looped over.
        foreach (var channel in selected) Config.Channels.Remove(channel);
    }
}
