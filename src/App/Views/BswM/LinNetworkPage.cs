/*
 * Builds a WinForms page that edits the LIN network held by the shared NetworkSession. The page
 * has a header with the source path and import buttons, and tabs for general settings, nodes,
 * frames, signals and schedule tables. The node, frame, signal and entry grids bind straight to
 * the network's lists, so the add and remove handlers change those lists in place. Scalar settings
 * are copied into controls by LoadControlsFromNetwork and written back by SaveControlsToNetwork.
 * Any session change reloads every control through RunWhileBinding. TrimToFreeVersionLimits drops
 * frames and tables from the end, then drops the signals and schedule entries whose frame is gone.
 */
using App.Dialogs;
using App.Localization;
using PrivoTro.Models;
using PrivoTro.Models.Lin;
using Generator.Ui;
using PrineTec.Auth.Utilities;

namespace App.Views.BswM;

/// <summary>
/// Visual LIN network configuration (nodes, frames, signals and schedule tables).
/// </summary>
public sealed class LinNetworkPage : ConfigPanelBase
{
    /// <summary>
    /// Kept for the configuration store, which remembers the last LDF file between imports.
    /// </summary>
    private readonly ProjectContext m_Context;
    private readonly NetworkSession m_Session;
    /// <summary>
    /// Every control field starts as null! and is assigned by the Build* methods, so nothing may
    /// read these fields before the layout has been built.
    /// </summary>
    private TextBox m_PathTextBox = null!;
    private Label m_PathLabel = null!;
    private Button m_BrowseButton = null!;
    private Button m_ImportButton = null!;
    private TextBox m_ProtocolTextBox = null!;
    private NumericUpDown m_SpeedUpDown = null!;
    private TextBox m_MasterTextBox = null!;
    private NumericUpDown m_TimeBaseUpDown = null!;
    private NumericUpDown m_JitterUpDown = null!;
    private ComboBox m_LocalRoleComboBox = null!;
    private DataGridView m_NodesGrid = null!;
    private DataGridView m_FramesGrid = null!;
    private DataGridView m_SignalsGrid = null!;
    private ListBox m_TablesList = null!;
    private DataGridView m_EntriesGrid = null!;

    /// <summary>
    /// m_Session is the same object as context.LinNetworkDatabase, and every edit on this page
    /// mutates its Network directly.
    /// </summary>
    public LinNetworkPage(ProjectContext context) : base(context, context.LinGeneration)
    {
        m_Context = context;
        m_Session = context.LinNetworkDatabase;
        BuildUi();
        // Subscribed after BuildUi, so OnNetworkChanged only runs once the control fields it
        // reloads exist.
        m_Session.AddChangedHandler(OnNetworkChanged);
        // The header caption row is laid out from the current font, so it has to be redone
        // whenever the font changes.
        FontChanged += HandleFontChanged;
    }

    protected override void RefreshTheme()
    {
        ApplyHeaderTheme();
    }

    /// <summary>
    /// Shared by theme refresh, font change and header construction: it rescales spacing to the
    /// current font, then lays out the label, path box and both buttons with the active palette.
    /// </summary>
    private void ApplyHeaderTheme()
    {
        UiSpacing.UseScaleFont(Font);
        ControlLayout.LayoutCaptionRow(m_PathLabel, m_PathTextBox, m_BrowseButton, m_ImportButton, ThemeManager.CurrentPalette);
    }

    /// <summary>
    /// Always read through the session, so after a reset or an import the page sees the current
    /// network and not a stale one.
    /// </summary>
    private LinNetwork Network => m_Session.Network;

    /// <summary>
    /// Row 0 sizes to the header, and row 1 gives all remaining height to the tab control.
    /// </summary>
    protected override void BuildLayout(Panel host)
    {
        TableLayoutPanel layout = new()
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 2,
            Margin = UiSpacing.Pad(0)
        };
        layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        layout.Controls.Add(BuildHeader(), 0, 0);
        TabControl tabs = new() { Dock = DockStyle.Fill };
        tabs.TabPages.Add(BuildGeneralTab());
        tabs.TabPages.Add(BuildNodesTab());
        tabs.TabPages.Add(BuildFramesTab());
        tabs.TabPages.Add(BuildSignalsTab());
        tabs.TabPages.Add(BuildScheduleTab());
        layout.Controls.Add(tabs, 0, 1);
        host.Controls.Add(layout);
    }

    /// <summary>
    /// Column 1 takes 100 percent, so only the path text box stretches while the label and both
    /// buttons keep their natural width.
    /// </summary>
    private Control BuildHeader()
    {
        TableLayoutPanel header = new()
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            ColumnCount = 4,
            RowCount = 1,
            Margin = UiSpacing.Scale(0, 0, 0, 4),
            Tag = StringTable.dsq()
        };
        header.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        header.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        header.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        header.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        m_PathLabel = new Label { Text = StringTable.iki() };
        // Read-only: its text comes only from the session's SourcePath in LoadControlsFromNetwork,
        // never from typing.
        m_PathTextBox = new TextBox { ReadOnly = true };
        m_BrowseButton = new Button();
        ControlLayout.ConfigureTextButton(m_BrowseButton);
        m_BrowseButton.Click += OnBrowseClick;
        m_ImportButton = new Button { Text = StringTable.idn() };
        m_ImportButton.Click += OnImportClick;
        header.Controls.Add(m_PathLabel, 0, 0);
        header.Controls.Add(m_PathTextBox, 1, 0);
        header.Controls.Add(m_BrowseButton, 2, 0);
        header.Controls.Add(m_ImportButton, 3, 0);
        ApplyHeaderTheme();
        return header;
    }

    private TabPage BuildGeneralTab()
    {
        TabPage page = new(StringTable.hic()) { Padding = UiSpacing.Pad(8) };
        TableLayoutPanel layout = new()
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            ColumnCount = 2,
            Margin = UiSpacing.Pad(0)
        };
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        m_ProtocolTextBox = new TextBox();
        // The speed range is 1 to 1,000,000 in steps of 100. LoadControlsFromNetwork clamps stored
        // values into this range before assigning them.
        m_SpeedUpDown = new NumericUpDown
        {
            Minimum = 1m,
            Maximum = 1000000m,
            Increment = 100m,
            ThousandsSeparator = true
        };
        m_MasterTextBox = new TextBox();
        // The time base takes one decimal place between 0.1 and 1000. The jitter below takes two
        // decimals between 0 and 100.
        m_TimeBaseUpDown = new NumericUpDown
        {
            Minimum = 0.1m,
            Maximum = 1000m,
            Increment = 0.5m,
            DecimalPlaces = 1
        };
        m_JitterUpDown = new NumericUpDown
        {
            Minimum = 0m,
            Maximum = 100m,
            Increment = 0.1m,
            DecimalPlaces = 2
        };
        m_LocalRoleComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        // Item order is significant: index 0 is read and written as LinNodeRole.Master and index 1
        // as LinNodeRole.Slave.
        m_LocalRoleComboBox.Items.AddRange(new object[] { StringTable.ikj(), StringTable.ikk() });
        AddSetting(layout, StringTable.ikl(), m_ProtocolTextBox);
        AddSetting(layout, StringTable.ikm(), m_SpeedUpDown);
        AddSetting(layout, StringTable.ikn(), m_MasterTextBox);
        AddSetting(layout, StringTable.iko(), m_TimeBaseUpDown);
        AddSetting(layout, StringTable.ikp(), m_JitterUpDown);
        AddSetting(layout, StringTable.ikq(), m_LocalRoleComboBox);
        page.Controls.Add(layout);
        return page;
    }

    private TabPage BuildNodesTab()
    {
        TabPage page = new(StringTable.ehh()) { Padding = UiSpacing.Pad(8) };
        m_NodesGrid = BuildGrid();
        m_NodesGrid.Columns.Add(CreateTextColumn(StringTable.iaw(), StringTable.ikr(), 140));
        // The role column is generated from the LinNodeRole enum and uses the same string for its
        // bound property and its header.
        m_NodesGrid.Columns.Add(EnumBinding.CreateEnumColumn<LinNodeRole>(StringTable.iks(), StringTable.iks(), null, 80f));
        Button addButton = new() { Text = StringTable.ikt(), AutoSize = true };
        addButton.Click += OnAddNodeClick;
        Button removeButton = new() { Text = StringTable.ify(), AutoSize = true };
        removeButton.Click += OnRemoveNodesClick;
        page.Controls.Add(BuildGridToolbar(m_NodesGrid, addButton, removeButton));
        return page;
    }

    private TabPage BuildFramesTab()
    {
        TabPage page = new(StringTable.ehs()) { Padding = UiSpacing.Pad(8) };
        m_FramesGrid = BuildGrid();
        m_FramesGrid.Columns.Add(CreateTextColumn(StringTable.iaw(), StringTable.iku(), 130));
        // Captured by the formatting and parsing handlers below, which compare against its Index
        // to act only on the frame id column.
        DataGridViewTextBoxColumn frameIdColumn = CreateTextColumn(StringTable.ikv(), StringTable.ikw(), 60);
        m_FramesGrid.Columns.Add(frameIdColumn);
        m_FramesGrid.Columns.Add(CreateTextColumn(StringTable.ikx(), StringTable.iax(), 45));
        m_FramesGrid.Columns.Add(EnumBinding.CreateEnumColumn<LinChecksumType>(StringTable.iky(), StringTable.iky(), null, 80f));
        m_FramesGrid.Columns.Add(CreateTextColumn(StringTable.ikz(), StringTable.ikz(), 110));
        // Shows an int id as the StringTable.eev() prefix followed by the id formatted with the
        // StringTable.eic() format string. Invariant culture keeps the text independent of the
        // user's locale.
        m_FramesGrid.CellFormatting += (_, e) =>
        {
            if (e.ColumnIndex == frameIdColumn.Index && e.Value is int id)
            {
                e.Value = StringTable.eev() + id.ToString(StringTable.eic(), global::System.Globalization.CultureInfo.InvariantCulture);
                e.FormattingApplied = true;
            }
        };
        // Reverses the display formatting, so the bound integer property receives an int rather
        // than the edited text. Text that cannot be parsed becomes 0.
        m_FramesGrid.CellParsing += (_, e) =>
        {
            if (e.ColumnIndex == frameIdColumn.Index && e.Value is string text)
            {
                e.Value = ParseFrameId(text);
                e.ParsingApplied = true;
            }
        };
        Button addButton = new() { Text = StringTable.ila(), AutoSize = true };
        addButton.Click += OnAddFrameClick;
        Button removeButton = new() { Text = StringTable.ify(), AutoSize = true };
        removeButton.Click += OnRemoveFramesClick;
        page.Controls.Add(BuildGridToolbar(m_FramesGrid, addButton, removeButton));
        return page;
    }

    private TabPage BuildSignalsTab()
    {
        TabPage page = new(StringTable.gjk()) { Padding = UiSpacing.Pad(8) };
        m_SignalsGrid = BuildGrid();
        m_SignalsGrid.Columns.Add(CreateTextColumn(StringTable.iaw(), StringTable.ilb(), 130));
        m_SignalsGrid.Columns.Add(CreateTextColumn(StringTable.ilc(), StringTable.ild(), 110));
        m_SignalsGrid.Columns.Add(CreateTextColumn(StringTable.ile(), StringTable.ilf(), 50));
        m_SignalsGrid.Columns.Add(CreateTextColumn(StringTable.gxh(), StringTable.gxh(), 55));
        m_SignalsGrid.Columns.Add(CreateTextColumn(StringTable.ilg(), StringTable.ilh(), 55));
        m_SignalsGrid.Columns.Add(CreateTextColumn(StringTable.ikz(), StringTable.ikz(), 100));
        Button addButton = new() { Text = StringTable.ili(), AutoSize = true };
        addButton.Click += OnAddSignalClick;
        Button removeButton = new() { Text = StringTable.ify(), AutoSize = true };
        removeButton.Click += OnRemoveSignalsClick;
        page.Controls.Add(BuildGridToolbar(m_SignalsGrid, addButton, removeButton));
        return page;
    }

    private TabPage BuildScheduleTab()
    {
        TabPage page = new(StringTable.ilj()) { Padding = UiSpacing.Pad(8) };
        // IntegralHeight is off so the list can fill its split panel exactly instead of snapping
        // to whole item rows.
        m_TablesList = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        m_TablesList.SelectedIndexChanged += OnTableSelectionChanged;
        Button addTableButton = new() { Text = StringTable.ilk(), AutoSize = true };
        addTableButton.Click += OnAddTableClick;
        Button removeTableButton = new() { Text = StringTable.ill(), AutoSize = true };
        removeTableButton.Click += OnRemoveTableClick;
        FlowLayoutPanel tableButtons = new() { Dock = DockStyle.Top, AutoSize = true };
        tableButtons.Controls.AddRange(new Control[] { addTableButton, removeTableButton });
        TableLayoutPanel tablesLayout = new()
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 3
        };
        tablesLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        tablesLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        tablesLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        tablesLayout.Controls.Add(new Label { Text = StringTable.ilm(), AutoSize = true, Tag = StringTable.dvu() }, 0, 0);
        tablesLayout.Controls.Add(tableButtons, 0, 1);
        tablesLayout.Controls.Add(m_TablesList, 0, 2);
        m_EntriesGrid = BuildGrid();
        m_EntriesGrid.Columns.Add(CreateTextColumn(StringTable.ilc(), StringTable.ild(), 150));
        m_EntriesGrid.Columns.Add(CreateTextColumn(StringTable.iho(), StringTable.iln(), 90));
        Button addEntryButton = new() { Text = StringTable.ilo(), AutoSize = true };
        addEntryButton.Click += OnAddEntryClick;
        Button removeEntriesButton = new() { Text = StringTable.ilp(), AutoSize = true };
        removeEntriesButton.Click += OnRemoveEntriesClick;
        // Horizontal orientation places the table list above the entry grid.
        SplitContainer split = new() { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
        SplitterHelper.SetInitialSplit(split, 0.42f, 140, 180);
        split.Panel1.Controls.Add(tablesLayout);
        split.Panel2.Controls.Add(BuildGridToolbar(m_EntriesGrid, addEntryButton, removeEntriesButton));
        page.Controls.Add(split);
        return page;
    }

    /// <summary>
    /// Maps the list selection back to the network's table list. It returns null when nothing is
    /// selected or the index runs past ScheduleTables, for example after the network was replaced
    /// but before RefreshTableList ran.
    /// </summary>
    private LinScheduleTable? SelectedTable
    {
        get
        {
            if (m_TablesList.SelectedIndex < 0 || m_TablesList.SelectedIndex >= Network.ScheduleTables.Count)
            {
                return null;
            }
            return Network.ScheduleTables[m_TablesList.SelectedIndex];
        }
    }

    /// <summary>
    /// Copies the current network into every control. OnNetworkChanged calls it inside
    /// RunWhileBinding.
    /// </summary>
    protected override void LoadControlsFromNetwork()
    {
        m_PathTextBox.Text = m_Session.SourcePath;
        m_ProtocolTextBox.Text = Network.ProtocolVersion;
        // NumericUpDown throws when Value falls outside Minimum to Maximum, so stored values are
        // clamped first. A speed of 0 shows as 1, and 2,000,000 shows as 1,000,000.
        m_SpeedUpDown.Value = Math.Clamp(Network.Speed, (int)m_SpeedUpDown.Minimum, (int)m_SpeedUpDown.Maximum);
        m_MasterTextBox.Text = Network.MasterNodeName;
        m_TimeBaseUpDown.Value = Clamp((decimal)Network.TimeBaseMs, m_TimeBaseUpDown);
        m_JitterUpDown.Value = Clamp((decimal)Network.JitterMs, m_JitterUpDown);
        // Any role other than Master selects the second item, which SaveControlsToNetwork writes
        // back as Slave.
        m_LocalRoleComboBox.SelectedIndex = Network.LocalNodeRole != LinNodeRole.Master ? 1 : 0;
        // Clearing DataSource first forces each grid to rebind and rebuild its rows even when the
        // same list instance is assigned again.
        m_NodesGrid.DataSource = null;
        m_NodesGrid.DataSource = Network.Nodes;
        m_FramesGrid.DataSource = null;
        m_FramesGrid.DataSource = Network.Frames;
        m_SignalsGrid.DataSource = null;
        m_SignalsGrid.DataSource = Network.Signals;
        RefreshTableList();
    }

    /// <summary>
    /// Rebuilds the table names from the network and keeps the previous selection index where it
    /// still fits.
    /// </summary>
    private void RefreshTableList()
    {
        // Captured before Items.Clear, because clearing resets the selection.
        int selectedIndex = m_TablesList.SelectedIndex;
        m_TablesList.BeginUpdate();
        m_TablesList.Items.Clear();
        foreach (LinScheduleTable table in Network.ScheduleTables)
        {
            m_TablesList.Items.Add(table.Name);
        }
        m_TablesList.EndUpdate();
        if (m_TablesList.Items.Count > 0)
        {
            // With no earlier selection, the first table is chosen. An old index past the end is
            // clamped to the last item: three tables with index 2 selected, after one is removed,
            // select index 1. Assigning SelectedIndex raises OnTableSelectionChanged, which
            // rebinds the entry grid.
            m_TablesList.SelectedIndex = Math.Clamp(selectedIndex < 0 ? 0 : selectedIndex, 0, m_TablesList.Items.Count - 1);
        }
        else
        {
            // With no tables there is no selection to raise a change event, so the entry grid is
            // cleared directly.
            RefreshEntriesGrid();
        }
    }

    private void RefreshEntriesGrid()
    {
        // Unbinding comes first, so the grid is left empty whenever no table is selected.
        m_EntriesGrid.DataSource = null;
        LinScheduleTable? table = SelectedTable;
        if (table is not null)
        {
            m_EntriesGrid.DataSource = table.Entries;
        }
    }

    protected override void SaveControlsToNetwork()
    {
        // Commits any cell still being edited into its bound object before the settings are
        // written.
        m_NodesGrid.EndEdit();
        m_FramesGrid.EndEdit();
        m_SignalsGrid.EndEdit();
        m_EntriesGrid.EndEdit();
        // While Binding is true, the scalar settings are not written back. The grid edits
        // committed above are kept.
        if (Binding)
        {
            return;
        }
        // A blank protocol box falls back to the StringTable.egg() value rather than storing an
        // empty version.
        Network.ProtocolVersion = string.IsNullOrWhiteSpace(m_ProtocolTextBox.Text)
            ? StringTable.egg()
            : m_ProtocolTextBox.Text.Trim();
        Network.Speed = (int)m_SpeedUpDown.Value;
        Network.MasterNodeName = m_MasterTextBox.Text.Trim();
        Network.TimeBaseMs = (double)m_TimeBaseUpDown.Value;
        Network.JitterMs = (double)m_JitterUpDown.Value;
        // Index 1 becomes Slave, and every other index, including -1 for no selection, becomes
        // Master.
        Network.LocalNodeRole = m_LocalRoleComboBox.SelectedIndex == 1 ? LinNodeRole.Slave : LinNodeRole.Master;
    }

    protected override void ResetConfig()
    {
        m_Session.Reset();
    }

    /// <summary>
    /// Returns the text from GenerationLimits.alq when FreeVersionPolicy.alm returns true for the
    /// current frame and table counts, and otherwise returns null.
    /// </summary>
    protected override string? GetFreeVersionLimitMessage()
    {
        int frameCount = Network.Frames.Count;
        int tableCount = Network.ScheduleTables.Count;
        return FreeVersionPolicy.alm(frameCount, tableCount, GenerationLimits.FreeVersion)
            ? GenerationLimits.alq(frameCount, tableCount) : null;
    }

    protected override void TrimToFreeVersionLimits()
    {
        // Frames are removed from the end, so the earliest frames survive. If the limit were 4 and
        // six frames existed, frames five and six would go.
        while (Network.Frames.Count > GenerationLimits.FreeVersionMaxMessages)
        {
            Network.Frames.RemoveAt(Network.Frames.Count - 1);
        }
        // Names are gathered after trimming and compared case-insensitively, so "Frm" and "FRM"
        // count as the same frame.
        HashSet<string> frameNames = Network.Frames.Select(static frame => frame.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Walks backwards so that RemoveAt does not shift unvisited signals into an index already
        // passed. A signal whose FrameName names no surviving frame, including an empty name, is
        // removed.
        for (int index = Network.Signals.Count - 1; index >= 0; index--)
        {
            if (!frameNames.Contains(Network.Signals[index].FrameName))
            {
                Network.Signals.RemoveAt(index);
            }
        }
        // Schedule tables are cut from the end in the same way as frames.
        while (Network.ScheduleTables.Count > GenerationLimits.FreeVersionMaxScheduleTables)
        {
            Network.ScheduleTables.RemoveAt(Network.ScheduleTables.Count - 1);
        }
        // In the tables that remain, entries that point at a removed or unknown frame are dropped,
        // again iterating backwards for safe removal.
        foreach (LinScheduleTable table in Network.ScheduleTables)
        {
            for (int index = table.Entries.Count - 1; index >= 0; index--)
            {
                if (!frameNames.Contains(table.Entries[index].FrameName))
                {
                    table.Entries.RemoveAt(index);
                }
            }
        }
    }

    public override void OpenFile()
    {
        ImportLdf();
    }

    /// <summary>
    /// The menu's OpenFile and both header buttons all route here.
    /// </summary>
    private void ImportLdf()
    {
        using OpenFileDialog dialog = new()
        {
            Title = StringTable.ilq(),
            Filter = StringTable.ilr()
        };
        string? last = m_Context.Configuration.Current.LastLdfFile;
        // The last file is offered again only when it still exists on disk. Otherwise the dialog
        // opens with its own default location.
        if (!string.IsNullOrWhiteSpace(last) && File.Exists(last))
        {
            dialog.FileName = last;
            dialog.InitialDirectory = Path.GetDirectoryName(last);
        }
        // Cancelling leaves the network and the stored path unchanged.
        if (dialog.ShowDialog(FindForm()) != DialogResult.OK)
        {
            return;
        }
        // The path is remembered only after a successful load, so a failed import never replaces
        // the stored last file.
        if (m_Session.LoadFile(dialog.FileName))
        {
            m_Context.Configuration.Update(config => config.LastLdfFile = dialog.FileName);
            return;
        }
        // Only the session's first message is shown. If the load failed without a message, nothing
        // is displayed.
        string? message = m_Session.Messages.FirstOrDefault();
        if (message is not null)
        {
            MessageBox.Show(FindForm(), message, StringTable.ils(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    /// <summary>
    /// Returns the lowest id from 0 to MaxUnconditionalFrameId, inclusive, that no frame uses. With
    /// ids {0, 1, 3} it returns 2.
    /// </summary>
    private int NextFreeFrameId()
    {
        HashSet<int> used = Network.Frames.Select(static frame => frame.FrameId).ToHashSet();
        for (int id = 0; id <= LinNetworkValidator.MaxUnconditionalFrameId; id++)
        {
            if (!used.Contains(id))
            {
                return id;
            }
        }
        // When every id in the range is taken, it falls back to 0, so the new frame then shares id
        // 0.
        return 0;
    }

    /// <summary>
    /// Text that starts with the StringTable.eev() prefix, in any letter case, is read as hex after
    /// skipping its first two characters, so the prefix followed by 1A gives 26. Any other text is
    /// read as a decimal integer: " 17 " gives 17. Text that fails to parse gives 0.
    /// </summary>
    private static int ParseFrameId(string text)
    {
        string trimmed = text.Trim();
        if (trimmed.StartsWith(StringTable.eev(), StringComparison.OrdinalIgnoreCase))
        {
            return int.TryParse(trimmed.AsSpan(2), global::System.Globalization.NumberStyles.HexNumber, global::System.Globalization.CultureInfo.InvariantCulture, out int value) ? value : 0;
        }
        return int.TryParse(trimmed, global::System.Globalization.NumberStyles.Integer, global::System.Globalization.CultureInfo.InvariantCulture, out int parsed) ? parsed : 0;
    }

    /// <summary>
    /// Keeps a value inside a control's own bounds, so assigning Value cannot throw.
    /// </summary>
    private static decimal Clamp(decimal value, NumericUpDown numeric)
    {
        return Math.Clamp(value, numeric.Minimum, numeric.Maximum);
    }

    /// <summary>
    /// Columns are declared by hand and bound through DataPropertyName, so AutoGenerateColumns is
    /// off. New rows come only from the Add buttons, because the built-in new row is disabled.
    /// </summary>
    private static DataGridView BuildGrid()
    {
        return new DataGridView
        {
            Dock = DockStyle.Fill,
            AutoGenerateColumns = false,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = true,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
        };
    }

    /// <summary>
    /// Stacks a row of buttons above the grid. The toolbar row sizes to its buttons and the grid
    /// takes the rest of the height.
    /// </summary>
    private static Control BuildGridToolbar(DataGridView grid, params Button[] buttons)
    {
        FlowLayoutPanel toolbar = new() { Dock = DockStyle.Top, AutoSize = true, Margin = UiSpacing.Pad(0) };
        toolbar.Controls.AddRange(buttons);
        TableLayoutPanel layout = new()
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 2,
            Margin = UiSpacing.Pad(0)
        };
        layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        layout.Controls.Add(toolbar, 0, 0);
        layout.Controls.Add(grid, 0, 1);
        return layout;
    }

    /// <summary>
    /// The bound items are copied into a list before acting, because removing from the bound list
    /// changes SelectedRows while it is being enumerated. Distinct stops one item from being acted
    /// on twice, and rows without a bound item are skipped.
    /// </summary>
    private void ForEachSelected(DataGridView grid, Action<object> action)
    {
        foreach (object? item in grid.SelectedRows.Cast<DataGridViewRow>().Select(static row => row.DataBoundItem).Where(static item => item is not null).Distinct().ToList())
        {
            action(item!);
        }
    }

    /// <summary>
    /// fillWeight is relative to the other columns of the same grid, since every grid uses Fill
    /// sizing. In the nodes grid, 140 against 80 gives the name column the larger share.
    /// </summary>
    private static DataGridViewTextBoxColumn CreateTextColumn(string propertyName, string header, int fillWeight)
    {
        return new DataGridViewTextBoxColumn
        {
            DataPropertyName = propertyName,
            HeaderText = header,
            FillWeight = fillWeight
        };
    }

    /// <summary>
    /// Any session change, such as a reset or an import, reloads every control. The reload runs
    /// inside RunWhileBinding.
    /// </summary>
    private void OnNetworkChanged(object? sender, EventArgs e)
    {
        RunWhileBinding(LoadControlsFromNetwork);
    }

    private void HandleFontChanged(object? sender, EventArgs e)
    {
        ApplyHeaderTheme();
    }

    /// <summary>
    /// The browse and import buttons behave the same: each opens the LDF import dialog.
    /// </summary>
    private void OnBrowseClick(object? sender, EventArgs e)
    {
        ImportLdf();
    }

    private void OnImportClick(object? sender, EventArgs e)
    {
        ImportLdf();
    }

    /// <summary>
    /// The default name is the prefix plus count + 1. After a removal this can repeat an existing
    /// name: with three nodes, removing the second and adding one reuses the number 3.
    /// </summary>
    private void OnAddNodeClick(object? sender, EventArgs e)
    {
        Network.Nodes.Add(new LinNode { Name = StringTable.ilt() + (Network.Nodes.Count + 1) });
    }

    private void OnRemoveNodesClick(object? sender, EventArgs e)
    {
        // Casts each selected row's bound item back to LinNode, which holds because the grid is
        // bound to Network.Nodes.
        ForEachSelected(m_NodesGrid, item => Network.Nodes.Remove((LinNode)item));
    }

    private void OnAddFrameClick(object? sender, EventArgs e)
    {
        // A new frame takes the lowest free id and 8 data bytes. Its name follows the same count +
        // 1 rule as nodes.
        Network.Frames.Add(new LinFrame
        {
            Name = StringTable.inw() + (Network.Frames.Count + 1),
            FrameId = NextFreeFrameId(),
            LengthBytes = 8
        });
    }

    private void OnRemoveFramesClick(object? sender, EventArgs e)
    {
        ForEachSelected(m_FramesGrid, item => Network.Frames.Remove((LinFrame)item));
    }

    private void OnAddSignalClick(object? sender, EventArgs e)
    {
        // A new signal is 8 bits wide and attached to the first frame. With no frames, its
        // FrameName is empty, and TrimToFreeVersionLimits would remove it unless some frame name
        // is empty too.
        Network.Signals.Add(new LinSignal
        {
            Name = StringTable.ilu() + (Network.Signals.Count + 1),
            FrameName = Network.Frames.FirstOrDefault()?.Name ?? string.Empty,
            SizeBits = 8
        });
    }

    private void OnRemoveSignalsClick(object? sender, EventArgs e)
    {
        ForEachSelected(m_SignalsGrid, item => Network.Signals.Remove((LinSignal)item));
    }

    private void OnTableSelectionChanged(object? sender, EventArgs e)
    {
        RefreshEntriesGrid();
    }

    /// <summary>
    /// The new table gets the prefix plus count + 1 as its name.
    /// </summary>
    private void OnAddTableClick(object? sender, EventArgs e)
    {
        Network.ScheduleTables.Add(new LinScheduleTable { Name = StringTable.ilv() + (Network.ScheduleTables.Count + 1) });
        RefreshTableList();
        // Selecting the new last item raises the selection change, which binds the entry grid to
        // the new table's empty list.
        m_TablesList.SelectedIndex = Network.ScheduleTables.Count - 1;
    }

    private void OnRemoveTableClick(object? sender, EventArgs e)
    {
        // The bounds check guards against the list and ScheduleTables being out of step.
        // RefreshTableList then clamps the selection to the remaining tables.
        if (m_TablesList.SelectedIndex >= 0 && m_TablesList.SelectedIndex < Network.ScheduleTables.Count)
        {
            Network.ScheduleTables.RemoveAt(m_TablesList.SelectedIndex);
            RefreshTableList();
        }
    }

    private void OnAddEntryClick(object? sender, EventArgs e)
    {
        // Does nothing when no table is selected. Each new entry points at the first frame, or at
        // an empty name when there are no frames, with a 10 ms delay.
        SelectedTable?.Entries.Add(new LinScheduleEntry
        {
            FrameName = Network.Frames.FirstOrDefault()?.Name ?? string.Empty,
            DelayMs = 10.0
        });
    }

    private void OnRemoveEntriesClick(object? sender, EventArgs e)
    {
        // The table is captured once, so every removal in the loop works on the same entry list.
        LinScheduleTable? table = SelectedTable;
        if (table is not null)
        {
            ForEachSelected(m_EntriesGrid, item => table.Entries.Remove((LinScheduleEntry)item));
        }
    }
}
