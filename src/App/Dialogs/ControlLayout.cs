/*
 * Builds and restyles the WinForms controls of dialog toolbars and caption rows, reading spacing
 * through UiSpacing, colors from a ColorPalette and strings from StringTable. Button sizes come
 * from themed throwaway buttons and are then fixed onto the real ones. Tags written here steer
 * later restyling: RefreshButtonTheme walks the control tree and skips buttons in panels tagged as
 * top-bar cells. Grid styling also hooks the grid's editing event so drop-downs are themed when
 * they open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using App.Localization;
using PrineTec.Auth.Utilities;

namespace App.Dialogs;

internal static class ControlLayout
{
    public const string BrowseButtonKey = "BrowseButton";
    public const string InlineActionBarKey = "InlineActionBar";
    private const int BrowseButtonInteriorHorizontalOverheadDips = 4;

    public static Padding TopBarPadding => UiSpacing.Scale(8, 2, 8, 4);
    public static Padding CaptionLabelMargin => UiSpacing.Scale(3, 2, 8, 2);
    public static Padding FieldMargin => UiSpacing.Scale(0, 2, 3, 2);
    public static Padding BrowseButtonMargin => UiSpacing.Scale(3, 2, 3, 2);
    public static Padding ActionButtonPadding => UiSpacing.Scale(6, 2, 6, 2);
    public static Padding ActionButtonMargin => UiSpacing.Scale(0, 0, 4, 0);

    public static int CompactToolbarHeight => UiSpacing.Scale(24);

    /// <summary>
    /// Builds a temporary auto-sized button with the browse text and tag, themes and styles it like
    /// the real one, and returns its preferred size. The using block disposes the temporary button
    /// after the size is read.
    /// </summary>
    public static Size MeasureBrowseButtonSize(ColorPalette palette)
    {
        using var button = new Button
        {
            Text = StringTable.BrowseButtonText(),
            Tag = StringTable.BrowseButtonTag(),
            AutoSize = true
        };
        ThemeManager.Apply(button, palette);
        StyleActionButton(button);
        return button.PreferredSize;
    }

    /// <summary>
    /// Same as the browse measurement but uses the primary-button theme and the action text, so the
    /// returned width fits that label.
    /// </summary>
    public static Size MeasureActionButtonSize(ColorPalette palette)
    {
        using var button = new Button
        {
            Text = StringTable.ActionButtonText(),
            AutoSize = true
        };
        ThemeManager.StylePrimaryButton(button, palette);
        StyleActionButton(button);
        return button.PreferredSize;
    }

    /// <summary>
    /// Styles are applied first because StyleActionButton turns AutoSize on and sets its own
    /// Margin. The lines after it switch AutoSize off so the given Size holds, and replace that
    /// Margin with the caller's.
    /// </summary>
    public static void StyleToolbarButton(Button button, ColorPalette palette, bool isBrowseButton, Size size, Padding margin)
    {
        if (isBrowseButton)
            ThemeManager.Apply(button, palette);
        else
            ThemeManager.StylePrimaryButton(button, palette);
        StyleActionButton(button);

        // Only browse buttons keep a tag. Others get null, so an earlier tag on a reused button
        // does not linger.
        button.Tag = isBrowseButton ? StringTable.BrowseButtonTag() : null;
        button.AutoSize = false;
        button.Size = size;
        button.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        button.Margin = margin;
    }

    /// <summary>
    /// Lines up a caption, text box and two buttons at one shared height, the taller of the two
    /// measured buttons. For example, a browse height of 23 and an action height of 27 give all
    /// three sized controls a height of 27.
    /// </summary>
    public static void LayoutCaptionRow(Label captionLabel, TextBox textBox, Button browseButton, Button actionButton, ColorPalette palette)
    {
        Size browseSize = MeasureBrowseButtonSize(palette);
        Size actionSize = MeasureActionButtonSize(palette);
        int controlHeight = Math.Max(browseSize.Height, actionSize.Height);

        captionLabel.AutoSize = true;
        captionLabel.Dock = DockStyle.None;
        captionLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        captionLabel.Margin = CaptionLabelMargin;
        captionLabel.TextAlign = ContentAlignment.TopLeft;
        captionLabel.UseCompatibleTextRendering = true;

        // AutoSize must be off for the explicit height to apply to the text box.
        textBox.AutoSize = false;
        textBox.Dock = DockStyle.None;
        textBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        textBox.Height = controlHeight;
        textBox.Margin = FieldMargin;

        // Each button keeps its own measured width and takes the shared height. The margins here
        // differ from BrowseButtonMargin and ActionButtonMargin.
        StyleToolbarButton(browseButton, palette, true, new Size(browseSize.Width, controlHeight), UiSpacing.Scale(3, 2, 4, 2));
        StyleToolbarButton(actionButton, palette, false, new Size(actionSize.Width, controlHeight), UiSpacing.Scale(0, 2, 3, 2));
    }

    /// <summary>
    /// The root's font is passed to UiSpacing before the tree is restyled, because restyling reads
    /// the scaled padding and margin properties.
    /// </summary>
    public static void RefreshControlFont(Control root)
    {
        UiSpacing.UseScaleFont(root.Font);
        RefreshButtonTheme(root);
    }

    /// <summary>
    /// Visits the control and, recursively, every descendant. A button whose tag matches the
    /// text-button tag gets browse styling. Any other button gets action styling. Buttons inside a
    /// TableLayoutPanel tagged as a top-bar cell are left as they are.
    /// </summary>
    private static void RefreshButtonTheme(Control control)
    {
        if (control is Button button)
        {
            Control? parent = button.Parent;
            bool isTopBarCell = parent is TableLayoutPanel && parent.Tag as string == StringTable.TopBarCellTag();
            if (!isTopBarCell)
            {
                if (button.Tag as string == StringTable.TextButtonTag())
                {
                    StyleBrowseButton(button);
                }
                else
                {
                    StyleActionButton(button);
                }
            }
        }

        foreach (Control child in control.Controls)
        {
            RefreshButtonTheme(child);
        }
    }

    /// <summary>
    /// The tag set here is what RefreshButtonTheme matches to give this button browse styling on
    /// later refreshes.
    /// </summary>
    public static void ConfigureTextButton(Button button)
    {
        button.Tag = StringTable.TextButtonTag();
        button.AutoSize = true;
        button.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        button.Text = StringTable.TextButtonText();
    }

    /// <summary>
    /// Docking the text box to Fill lets it take the space left between the label and the browse
    /// button in its container.
    /// </summary>
    public static void StyleCaptionRow(Label label, TextBox textBox, Button browseButton)
    {
        label.AutoSize = true;
        label.Anchor = AnchorStyles.Left;
        label.Margin = CaptionLabelMargin;
        textBox.Dock = DockStyle.Fill;
        textBox.Margin = FieldMargin;
        StyleBrowseButton(browseButton);
    }

    /// <summary>
    /// With wrapping off and grow-and-shrink sizing, the bar stays on a single row as wide as its
    /// buttons.
    /// </summary>
    public static void StyleFlowPanel(FlowLayoutPanel inlineActionBar)
    {
        inlineActionBar.AutoSize = true;
        inlineActionBar.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        inlineActionBar.Dock = DockStyle.Top;
        inlineActionBar.FlowDirection = FlowDirection.LeftToRight;
        inlineActionBar.WrapContents = false;
        inlineActionBar.Padding = UiSpacing.Pad(0);
        inlineActionBar.Margin = UiSpacing.Scale(0, 2, 0, 0);
    }

    /// <summary>
    /// MinimumSize is cleared so a size constraint set earlier cannot stop the button from
    /// shrinking to its text.
    /// </summary>
    public static void StyleActionButton(Button actionButton)
    {
        actionButton.AutoSize = true;
        actionButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        actionButton.Dock = DockStyle.None;
        actionButton.Padding = ActionButtonPadding;
        actionButton.Margin = ActionButtonMargin;
        actionButton.MinimumSize = Size.Empty;
        actionButton.UseCompatibleTextRendering = true;
    }

    public static void StyleBrowseButton(Button button)
    {
        button.AutoSize = true;
        button.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        button.Dock = DockStyle.None;
        button.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        button.Padding = ActionButtonPadding;
        button.Margin = BrowseButtonMargin;
        button.MinimumSize = Size.Empty;
        button.UseCompatibleTextRendering = true;
    }

    /// <summary>
    /// The tag set here makes RefreshButtonTheme skip buttons placed directly in this panel. The
    /// panel has one row and two auto-sized columns.
    /// </summary>
    public static void StyleTwoColumnPanel(TableLayoutPanel topBarCell)
    {
        topBarCell.Tag = StringTable.TopBarCellTag();
        topBarCell.AutoSize = true;
        topBarCell.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        topBarCell.Dock = DockStyle.None;
        topBarCell.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        topBarCell.ColumnCount = 2;
        topBarCell.RowCount = 1;
        topBarCell.Padding = UiSpacing.Pad(0);
        topBarCell.Margin = UiSpacing.Scale(3, 2, 3, 2);
        topBarCell.ColumnStyles.Clear();
        topBarCell.RowStyles.Clear();
        topBarCell.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        topBarCell.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        topBarCell.RowStyles.Add(new RowStyle(SizeType.AutoSize));
    }

    /// <summary>
    /// All font, padding and color settings are applied while AutoSize is on, so the measured
    /// preferred width includes them. That width is then frozen, with the height forced to
    /// CompactToolbarHeight.
    /// </summary>
    public static void StyleCompactButton(Button button, ColorPalette palette, bool isBrowseButton, Padding margin)
    {
        button.AutoSize = true;
        button.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        button.UseCompatibleTextRendering = true;
        button.TextAlign = ContentAlignment.MiddleCenter;
        button.FlatStyle = FlatStyle.Flat;
        button.FlatAppearance.BorderSize = 1;
        button.FlatAppearance.BorderColor = palette.Accent;
        button.Font = ThemeManager.StandardFont;
        button.Cursor = Cursors.Hand;
        button.UseVisualStyleBackColor = false;
        button.Dock = DockStyle.None;
        button.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        button.Padding = ActionButtonPadding;
        button.Margin = margin;
        button.MinimumSize = Size.Empty;
        button.MaximumSize = Size.Empty;

        // The browse button is filled with the accent color. Other buttons show accent-colored
        // text on the panel background.
        if (isBrowseButton)
        {
            button.BackColor = palette.Accent;
            button.ForeColor = palette.AccentText;
        }
        else
        {
            button.BackColor = palette.PanelBackground;
            button.ForeColor = palette.Accent;
        }

        int width = button.GetPreferredSize(Size.Empty).Width;

        button.AutoSize = false;
        button.Size = new Size(width, CompactToolbarHeight);
    }

    public static void StyleDataGrid(DataGridView grid, ColorPalette palette)
    {
        grid.EnableHeadersVisualStyles = false;
        grid.BorderStyle = BorderStyle.None;
        grid.BackgroundColor = palette.WorkspaceBackground;
        grid.GridColor = palette.Border;
        grid.ForeColor = palette.PrimaryText;
        grid.RowHeadersVisible = false;
        grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
        grid.ColumnHeadersDefaultCellStyle.BackColor = palette.PanelBackground;
        grid.ColumnHeadersDefaultCellStyle.ForeColor = palette.PrimaryText;
        grid.ColumnHeadersDefaultCellStyle.SelectionBackColor = palette.PanelBackground;
        grid.ColumnHeadersDefaultCellStyle.SelectionForeColor = palette.PrimaryText;
        grid.DefaultCellStyle.BackColor = palette.InputBackground;
        grid.DefaultCellStyle.ForeColor = palette.PrimaryText;
        grid.DefaultCellStyle.SelectionBackColor = palette.Accent;
        grid.DefaultCellStyle.SelectionForeColor = palette.AccentText;

        // Only combo-box columns get extra styling. Every other column keeps the grid defaults set
        // above.
        foreach (DataGridViewColumn column in grid.Columns)
        {
            if (column is not DataGridViewComboBoxColumn combo)
                continue;

            combo.FlatStyle = FlatStyle.Standard;
            combo.DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton;
            combo.DefaultCellStyle.BackColor = palette.InputBackground;
            combo.DefaultCellStyle.ForeColor = palette.PrimaryText;
            combo.DefaultCellStyle.SelectionBackColor = palette.Accent;
            combo.DefaultCellStyle.SelectionForeColor = palette.AccentText;
        }

        // Removing the handler before adding it keeps repeated calls from attaching it more than
        // once to the same grid.
        grid.EditingControlShowing -= OnGridEditingControlShowing;
        grid.EditingControlShowing += OnGridEditingControlShowing;
    }

    /// <summary>
    /// Themes the combo box when a cell enters edit mode. It uses ThemeManager.CurrentPalette, not
    /// the palette that was passed to StyleDataGrid.
    /// </summary>
    private static void OnGridEditingControlShowing(object? sender, DataGridViewEditingControlShowingEventArgs e)
    {
        if (e.Control is not ComboBox comboBox)
            return;

        ThemeManager.Apply(comboBox, ThemeManager.CurrentPalette);
    }
}
