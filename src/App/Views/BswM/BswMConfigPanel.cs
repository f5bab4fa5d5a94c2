/*
 * The panel edits the BswM configuration held by the project's generation context, using three
 * tabbed grids for rules, action lists and request sources, plus a text box for the initial action
 * list. BuildLayout assembles the controls. LoadControlsFromNetwork binds each grid to its Config
 * list and copies the text into the box. SaveControlsToNetwork commits pending cell edits and
 * writes the trimmed text back. The Add and Remove buttons change the bound lists directly,
 * through closures that read Config at click time.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using App.Dialogs;
using App.Localization;
using PrivoTro.Models.BswM;
using Generator.Ui;
using PrineTec.Auth.Utilities;

namespace App.Views.BswM;
/// <summary>BswM configuration editor.</summary>
public sealed class BswMConfigPanel : ConfigPanelBase
{
    private readonly BswMGenerationContext _gen;
    /// <summary>
    /// The grid and text box fields are set in BuildLayout, the grids through CreateTab's out
    /// parameter; null! only silences nullable warnings, so any use before the layout is built
    /// would hit null.
    /// </summary>
    private DataGridView _dgvRules = null!;
    private DataGridView _dgvLists = null!;
    private DataGridView _dgvSources = null!;
    private TextBox _initialActionListBox = null!;

    /// <summary>
    /// BuildUi runs after _gen is assigned, because the grid builders and callbacks read Config
    /// through it.
    /// </summary>
    public BswMConfigPanel(ProjectContext context) : base(context, context.BswMGeneration)
    {
        _gen = context.BswMGeneration;
        BuildUi();
    }

    /// <summary>
    /// Config is read through _gen on every access instead of being cached, so code running after
    /// ResetConfig sees the new config object.
    /// </summary>
    private BswMConfig Config => _gen.Config;

    protected override void BuildLayout(Panel content)
    {
        var tabs = new TabControl { Dock = DockStyle.Fill };
        // The add lambda passes a localized prefix, the current list and a name selector to
        // NewEntryName. The remove lambda casts each bound item to the list's element type, so
        // each grid must stay bound to its matching list.
        tabs.TabPages.Add(CreateTab(
            StringTable.BswMTabRules(),
            out _dgvRules,
            ConfigureRuleGrid,
            () => Config.Rules.Add(new BswMRule { Name = NewEntryName(StringTable.BswMNameNewRulePrefix(), Config.Rules, rule => rule.Name) }),
            () => RemoveSelected(_dgvRules, o => Config.Rules.Remove((BswMRule)o))));
        tabs.TabPages.Add(CreateTab(
            StringTable.BswMTabActionLists(),
            out _dgvLists,
            ConfigureActionListGrid,
            () => Config.ActionLists.Add(new BswMActionList { Name = NewEntryName(StringTable.BswMNameNewActionPrefix(), Config.ActionLists, list => list.Name) }),
            () => RemoveSelected(_dgvLists, o => Config.ActionLists.Remove((BswMActionList)o))));
        tabs.TabPages.Add(CreateTab(
            StringTable.BswMTabRequestSources(),
            out _dgvSources,
            ConfigureSourceGrid,
            () => Config.Sources.Add(new BswMRequestSource { Name = NewEntryName(StringTable.BswMNameNewSourcePrefix(), Config.Sources, source => source.Name) }),
            () => RemoveSelected(_dgvSources, o => Config.Sources.Remove((BswMRequestSource)o))));

        // The label column sizes to its text and the text box column takes the remaining width.
        var initPanel = new TableLayoutPanel
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            ColumnCount = 2,
            Margin = UiSpacing.Pad(0),
            Padding = UiSpacing.Scale(0, 0, 0, 6),
        };
        initPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        initPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        _initialActionListBox = new TextBox { Dock = DockStyle.Fill };
        initPanel.Controls.Add(new Label
        {
            Text = StringTable.BswMInitialActionListLabel(),
            AutoSize = true,
            Padding = UiSpacing.Scale(0, 6, 8, 0),
        }, 0, 0);
        initPanel.Controls.Add(_initialActionListBox, 1, 0);

        // Row 0 sizes to the initial-action-list row and row 1 gives all remaining height to the
        // tabs.
        var split = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 2,
            Margin = UiSpacing.Pad(0),
        };
        split.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        split.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        split.Controls.Add(initPanel, 0, 0);
        split.Controls.Add(tabs, 0, 1);
        content.Controls.Add(split);
    }

    private static void ConfigureRuleGrid(DataGridView dgv)
    {
        // FillWeight values are relative. Here they sum to 110+80+130+90+60+55 = 525, so the name
        // column gets about 110/525, roughly 21 percent of the grid width.
        dgv.Columns.Add(new DataGridViewTextBoxColumn
        {
            DataPropertyName = PropName.Name,
            HeaderText = StringTable.BswMHdrRuleName(),
            FillWeight = 110f,
        });
        // The column binds to Mode; the header and its tip are the column's texts.
        var mode = EnumBinding.CreateEnumColumn<BswMMode>(nameof(BswMRule.Mode), StringTable.BswMHdrRuleMode(), null, 80f);
        mode.ToolTipText = StringTable.BswMHdrRuleModeTip();
        dgv.Columns.Add(mode);
        // This binding name comes from the string table rather than nameof, so the column shows
        // data only while that string matches a property of BswMRule.
        dgv.Columns.Add(new DataGridViewTextBoxColumn
        {
            DataPropertyName = StringTable.CachedText785(),
            HeaderText = StringTable.BswMHdrRuleControl(),
            FillWeight = 130f,
        });
        dgv.Columns.Add(new DataGridViewTextBoxColumn
        {
            DataPropertyName = StringTable.CachedText783(),
            HeaderText = StringTable.BswMHdrRuleStatus(),
            FillWeight = 90f,
        });
        dgv.Columns.Add(new DataGridViewTextBoxColumn
        {
            DataPropertyName = nameof(BswMRule.TrueActionList),
            HeaderText = StringTable.BswMHdrTrueList(),
            FillWeight = 60f,
        });
        dgv.Columns.Add(new DataGridViewTextBoxColumn
        {
            DataPropertyName = nameof(BswMRule.FalseActionList),
            HeaderText = nameof(BswMRule.FalseActionList),
            FillWeight = 55f,
        });
    }

    private static void ConfigureActionListGrid(DataGridView dgv)
    {
        // The weights sum to 90+200+70+70 = 430, so the Actions column gets about 47 percent of
        // the width.
        dgv.Columns.Add(new DataGridViewTextBoxColumn
        {
            DataPropertyName = PropName.Name,
            HeaderText = StringTable.BswMHdrActionList(),
            FillWeight = 90f,
        });
        dgv.Columns.Add(new DataGridViewTextBoxColumn
        {
            DataPropertyName = PropName.Actions,
            HeaderText = StringTable.BswMHdrActions(),
            FillWeight = 200f,
        });
        dgv.Columns.Add(new DataGridViewTextBoxColumn
        {
            DataPropertyName = nameof(BswMActionList.ComMUser),
            HeaderText = StringTable.BswMHdrCli(),
            FillWeight = 70f,
        });
        dgv.Columns.Add(new DataGridViewTextBoxColumn
        {
            DataPropertyName = nameof(BswMActionList.ComMChannel),
            HeaderText = StringTable.BswMHdrCser(),
            FillWeight = 70f,
        });
    }

    private static void ConfigureSourceGrid(DataGridView dgv)
    {
        // With Fill sizing, this single column spans the whole grid whatever its weight.
        dgv.Columns.Add(new DataGridViewTextBoxColumn
        {
            DataPropertyName = PropName.Name,
            HeaderText = StringTable.BswMHdrSourceName(),
            FillWeight = 100f,
        });
    }

    /// <summary>
    /// AutoGenerateColumns is false, so only the columns added by configure appear.
    /// AllowUserToAddRows is false, so new entries come only from the Add button, while the Delete
    /// key can still remove rows through the binding.
    /// </summary>
    private static TabPage CreateTab(string text, out DataGridView dgv, Action<DataGridView> configure, Action onAdd, Action onRemove)
    {
        var page = new TabPage(text);
        dgv = new DataGridView
        {
            Dock = DockStyle.Fill,
            AutoGenerateColumns = false,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = true,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
        };
        // Columns are added here, before LoadControlsFromNetwork sets DataSource, so the grid has
        // its columns in place when binding starts.
        configure(dgv);
        var flow = new FlowLayoutPanel
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            Margin = UiSpacing.Pad(0),
        };
        var btnAdd = new Button { Text = StringTable.FwWorkspaceBtnAdd(), AutoSize = true };
        btnAdd.Click += (_, _) => onAdd();
        var btnDel = new Button { Text = StringTable.FwWorkspaceBtnRemove(), AutoSize = true };
        btnDel.Click += (_, _) => onRemove();
        flow.Controls.AddRange(new Control[] { btnAdd, btnDel });
        var inner = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 2,
            Margin = UiSpacing.Pad(0),
        };
        inner.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        inner.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        inner.Controls.Add(flow, 0, 0);
        inner.Controls.Add(dgv, 0, 1);
        page.Controls.Add(inner);
        return page;
    }

    private static void RemoveSelected(DataGridView dgv, Action<object> remove)
    {
        // Distinct drops repeated items, and null DataBoundItems are skipped. ToList copies the
        // selection before any removal, so changing the bound list cannot alter the sequence while
        // it is enumerated. An empty selection removes nothing.
        foreach (var item in dgv.SelectedRows.Cast<DataGridViewRow>().Select(r => r.DataBoundItem).Distinct().Where(o => o != null).ToList())
            remove(item!);
    }

    protected override void LoadControlsFromNetwork()
    {
        // Clearing DataSource first forces a full rebind even when the same list instance is
        // assigned again, so rows reflect contents changed in place.
        _dgvRules.DataSource = null;
        _dgvRules.DataSource = Config.Rules;
        _dgvLists.DataSource = null;
        _dgvLists.DataSource = Config.ActionLists;
        _dgvSources.DataSource = null;
        _dgvSources.DataSource = Config.Sources;
        _initialActionListBox.Text = Config.InitialActionList;
    }

    protected override void SaveControlsToNetwork()
    {
        // EndEdit commits any cell still being edited to its bound object; without it the last
        // typed value could be missing from the config when it is saved.
        _dgvRules.EndEdit();
        _dgvLists.EndEdit();
        _dgvSources.EndEdit();
        // The text box is copied back only outside a bind pass; otherwise the stale box text could
        // overwrite InitialActionList while LoadControlsFromNetwork is loading new values. The value is stored
        // trimmed.
        if (!Binding)
            Config.InitialActionList = _initialActionListBox.Text.Trim();
    }

    /// <summary>
    /// A fresh default config object replaces the old one; the grids still point at the old lists
    /// until LoadControlsFromNetwork runs again.
    /// </summary>
    protected override void ResetConfig() => _gen.Config = BswMConfig.CreateDefault();

    /// <summary>
    /// Only the rule list is subject to the free-version limit; action lists and sources are not
    /// counted.
    /// </summary>
    protected override System.Collections.IList FreeVersionLimitedList => _gen.Config.Rules;

    /// <summary>
    /// The noun is a localized string that names the limited elements.
    /// </summary>
    protected override string FreeVersionElementNoun => StringTable.BswMFreeVersionElementNoun();
}
