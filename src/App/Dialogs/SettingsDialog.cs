/*
 * Shows one theme drop-down seeded from the stored setting. OK closes the dialog through its
 * DialogResult, and its Click handler stores the chosen theme with the Appearance and Workspace
 * scopes, so ConfigurationChanged fires. Cancel only closes the dialog.
 */
namespace App.Dialogs;

/// <summary>
/// File > Settings: the theme. OK saves it and tells the window to restyle and reload its panels.
/// </summary>
public sealed class SettingsDialog : Form
{
    private readonly ProjectContext context;
    private readonly ComboBox themeComboBox = new() { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };

    public SettingsDialog(ProjectContext context)
    {
        this.context = context;
        this.Text = "Settings";
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.StartPosition = FormStartPosition.CenterParent;
        this.MinimizeBox = false;
        this.MaximizeBox = false;
        this.ShowInTaskbar = false;
        this.ClientSize = new Size(360, 110);
        // Enum.GetNames lists the names by value, so the item index equals the AppTheme value
        // (Light 0, Dark 1); the casts here and in OnOkClick rely on the values running from 0
        // without gaps.
        this.themeComboBox.Items.AddRange(Enum.GetNames(typeof(AppTheme)));
        this.themeComboBox.SelectedIndex = (int)context.Configuration.Current.Theme;

        Button okButton = new() { Text = "OK", DialogResult = DialogResult.OK, AutoSize = true };
        Button cancelButton = new() { Text = "Cancel", DialogResult = DialogResult.Cancel, AutoSize = true };
        okButton.Click += this.OnOkClick;
        FlowLayoutPanel buttons = new() { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
        // The panel flows right to left, so Cancel sits at the right edge and OK to its left.
        buttons.Controls.AddRange([cancelButton, okButton]);
        TableLayoutPanel layout = new() { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(12) };
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        layout.Controls.Add(new Label { Text = "Theme", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
        layout.Controls.Add(this.themeComboBox, 1, 0);
        this.Controls.Add(layout);
        this.Controls.Add(buttons);
        this.AcceptButton = okButton;
        this.CancelButton = cancelButton;
        this.context.AppIcon.ApplyTo(this);
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // Also makes the stored theme ThemeManager's current palette; this runs once all controls
        // exist, so each of them is coloured.
        ThemeManager.Apply(this, this.context.Configuration.Current.Theme);
    }

    private void OnOkClick(object? sender, EventArgs e)
    {
        // Max maps a missing selection (index -1) to 0, which is Light.
        AppTheme theme = (AppTheme)Math.Max(0, this.themeComboBox.SelectedIndex);
        this.context.Configuration.Update(config => config.Theme = theme, ConfigurationChangeScope.Appearance | ConfigurationChangeScope.Workspace);
    }
}
