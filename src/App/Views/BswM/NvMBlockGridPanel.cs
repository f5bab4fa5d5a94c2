/*
 * Shows the NvM block list of the project's NvM configuration in an editable grid, with a tip
 * label and add and delete buttons above it. The grid is bound straight to the block list, so cell
 * edits, the Add button and deletions all change that list in place. Loading rebinds the grid to
 * whatever list the configuration holds at that moment. Saving only commits a pending cell edit.
 * Resetting swaps in a default configuration object, which the grid shows once loading runs again.
 */
namespace App.Views.BswM
{
    using System.Linq;
    using System.Windows.Forms;
    using App.Dialogs;
    using App.Localization;
    using PrivoTro.Models.NvM;
    using Generator.Ui;
    using PrineTec.Auth.Utilities;

    /// <summary>
    /// NvM block configuration viewer; add, delete and edit blocks.
    /// </summary>
    public sealed class NvMBlockGridPanel : ConfigPanelBase
    {
        /// <summary>
        /// Holder whose Config can be replaced by ResetConfig, so the Config property reads it anew
        /// on each use instead of keeping an NvMConfig.
        /// </summary>
        private readonly ConfigHolder _gen;
        /// <summary>
        /// Assigned in BuildLayout, so any use before the layout is built throws.
        /// </summary>
        private DataGridView _grid = null!;

        /// <summary>
        /// BuildUi runs after _gen is set, so layout code that reads Config sees the generation
        /// object.
        /// </summary>
        public NvMBlockGridPanel(ProjectContext context) : base(context, context.NvMGeneration)
        {
            _gen = context.NvMGeneration;
            BuildUi();
        }

        private NvMConfig Config => _gen.Config;

        protected override void BuildLayout(Panel content)
        {
            // Columns are declared by hand, so only the listed block properties appear. New rows
            // come only from the Add button, which gives them a name, while the Delete key can
            // still remove rows. With EditOnEnter a cell enters edit mode as soon as it is
            // selected.
            _grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AutoGenerateColumns = false,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = true,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                EditMode = DataGridViewEditMode.EditOnEnter
            };
            // In Fill mode each FillWeight is a share of the total of 935. Name at 130 gets about
            // 14 percent of the width, more than twice ShortName at 60.
            _grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                DataPropertyName = nameof(NvMBlock.Name),
                HeaderText = StringTable.NvMColName(),
                FillWeight = 130f
            });
            _grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                DataPropertyName = nameof(NvMBlock.ShortName),
                HeaderText = nameof(NvMBlock.ShortName),
                FillWeight = 60f
            });
            _grid.Columns.Add(EnumBinding.CreateEnumColumn<NvMBlockType>(
                nameof(NvMBlock.BlockType), StringTable.NvMColType(), null, 80f));
            _grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                DataPropertyName = nameof(NvMBlock.RteWritePort),
                HeaderText = StringTable.NvMColRteWrite(),
                FillWeight = 120f
            });
            _grid.Columns.Add(new DataGridViewCheckBoxColumn
            {
                DataPropertyName = nameof(NvMBlock.EnableRestorePort),
                HeaderText = StringTable.NvMColEnableRestore(),
                FillWeight = 45f
            });
            _grid.Columns.Add(new DataGridViewCheckBoxColumn
            {
                DataPropertyName = nameof(NvMBlock.StaticBlockIDCheck),
                HeaderText = StringTable.NvMColStaticId(),
                FillWeight = 55f
            });
            _grid.Columns.Add(new DataGridViewCheckBoxColumn
            {
                DataPropertyName = nameof(NvMBlock.CrcEnabled),
                HeaderText = StringTable.NvMColCrcEnabled(),
                FillWeight = 55f
            });
            _grid.Columns.Add(EnumBinding.CreateEnumColumn<NvMBlockManagement>(
                nameof(NvMBlock.BlockManagement), nameof(NvMBlock.BlockManagement), null, 80f));
            _grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                DataPropertyName = nameof(NvMBlock.NvProj),
                HeaderText = nameof(NvMBlock.NvProj),
                FillWeight = 55f
            });
            _grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                DataPropertyName = nameof(NvMBlock.CrcBlockName),
                HeaderText = nameof(NvMBlock.CrcBlockName),
                FillWeight = 70f
            });
            _grid.Columns.Add(new DataGridViewCheckBoxColumn
            {
                DataPropertyName = nameof(NvMBlock.UseDataSetSelection),
                HeaderText = StringTable.NvMColUseDataSetSel(),
                FillWeight = 60f
            });
            _grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                DataPropertyName = nameof(NvMBlock.UserBufferRomName),
                HeaderText = StringTable.NvMColUserRom(),
                FillWeight = 65f
            });
            _grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                DataPropertyName = nameof(NvMBlock.Notes),
                HeaderText = StringTable.NvMColNotes(),
                FillWeight = 60f
            });

            // Holds the two buttons side by side; AutoSize keeps the strip only as tall as they
            // are.
            var addDeleteRow = new FlowLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                FlowDirection = FlowDirection.LeftToRight,
                Margin = UiSpacing.Pad(0)
            };
            var lblTip = new Label
            {
                Text = StringTable.NvMBlocksColumnTip(),
                AutoSize = true,
                Tag = StringTable.StrongTag(),
                Margin = UiSpacing.Scale(0, 0, 0, 2)
            };
            var btnAdd = new Button { Text = StringTable.BtnAdd(), AutoSize = true };
            btnAdd.Click += (_, _) =>
            {
                // With three blocks the new one gets the prefix followed by 4, or the next number
                // that no block uses.
                Config.Blocks.Add(new NvMBlock
                {
                    Name = NewEntryName(StringTable.NvMNewBlockPrefix(), Config.Blocks, block => block.Name)
                });
            };
            var btnDelete = new Button { Text = StringTable.BtnDeleteSelected(), AutoSize = true };
            btnDelete.Click += (_, _) => DeleteSelectedRow();
            addDeleteRow.Controls.AddRange(new Control[] { btnAdd, btnDelete });

            // Stacks three rows: the tip, the button strip and the grid. The first two take their
            // content height and the percent row gives the grid the rest.
            var table = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 3,
                Margin = UiSpacing.Pad(0)
            };
            table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));   // grid expands
            table.Controls.Add(lblTip, 0, 0);
            table.Controls.Add(addDeleteRow, 0, 1);
            table.Controls.Add(_grid, 0, 2);
            content.Controls.Add(table);
        }

        protected override void LoadControlsFromNetwork()
        {
            // Clearing first makes the grid rebind even when the same list is assigned again, and
            // drops its columns' hold on a list that ResetConfig may have replaced.
            _grid.DataSource = null;
            _grid.DataSource = Config.Blocks;
        }

        /// <summary>
        /// With EditOnEnter the current cell may still be mid-edit, and the value typed there
        /// reaches the bound block only once the edit is ended.
        /// </summary>
        protected override void SaveControlsToNetwork() => _grid.EndEdit();

        /// <summary>
        /// Replaces the whole configuration, so the grid keeps showing the old block list until it
        /// is loaded again.
        /// </summary>
        protected override void ResetConfig() => _gen.Config = NvMConfig.CreateDefault();

        /// <summary>
        /// Exposes the same live list the grid edits, so its count follows every add and delete
        /// made here.
        /// </summary>
        protected override System.Collections.IList FreeVersionLimitedList => Config.Blocks;

        protected override string FreeVersionElementNoun => StringTable.NvMConfigElementNoun();

        private void DeleteSelectedRow()
        {
            // Selected blocks are gathered into a separate list before any removal, because
            // removing from the bound list changes the grid's rows while SelectedRows is being
            // read. Rows without a bound NvMBlock are dropped, and Distinct keeps a block from
            // being removed twice. With no selection the list is empty and nothing changes.
            var toRemove = _grid.SelectedRows.Cast<DataGridViewRow>()
                               .Select(r => r.DataBoundItem as NvMBlock)
                               .Where(b => b != null)
                               .Cast<NvMBlock>()
                               .Distinct()
                               .ToList();
            foreach (var block in toRemove)
            {
                Config.Blocks.Remove(block);
            }
        }
    }
}
