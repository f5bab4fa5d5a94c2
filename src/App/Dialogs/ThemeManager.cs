using PrineTec.Auth.Abstractions;

namespace App.Dialogs;

public enum AppTheme
{
    Light,
    Dark
}

/// <summary>
/// The colours of one theme.
/// </summary>
public sealed class ColorPalette
{
    public static readonly ColorPalette Light = new()
    {
        Accent = Color.FromArgb(0, 120, 160),
        AccentText = Color.White,
        PanelBackground = Color.FromArgb(243, 245, 248),
        WorkspaceBackground = Color.White,
        FormBackground = Color.FromArgb(232, 236, 241),
        Border = Color.FromArgb(200, 206, 214),
        PrimaryText = Color.FromArgb(28, 32, 40),
        InputBackground = Color.White
    };

    public static readonly ColorPalette Dark = new()
    {
        Accent = Color.FromArgb(0, 180, 200),
        AccentText = Color.FromArgb(16, 20, 26),
        PanelBackground = Color.FromArgb(36, 41, 50),
        WorkspaceBackground = Color.FromArgb(28, 32, 40),
        FormBackground = Color.FromArgb(24, 28, 36),
        Border = Color.FromArgb(64, 72, 86),
        PrimaryText = Color.FromArgb(228, 232, 238),
        InputBackground = Color.FromArgb(44, 50, 60)
    };

    public Color Accent { get; init; }

    public Color AccentText { get; init; }

    public Color PanelBackground { get; init; }

    public Color WorkspaceBackground { get; init; }

    public Color FormBackground { get; init; }

    public Color Border { get; init; }

    public Color PrimaryText { get; init; }

    public Color InputBackground { get; init; }
}

/// <summary>
/// Applies the selected theme to forms and controls. The static members are the program's own;
/// an instance is the theme that the sign-in library's dialogs receive.
/// </summary>
public sealed class ThemeManager : IAuthDialogTheme
{
    public static ColorPalette CurrentPalette { get; private set; } = ColorPalette.Light;

    public static Font StandardFont { get; } = new("Segoe UI", 9F, FontStyle.Regular);

    public static Font TitleFont { get; } = new("Segoe UI", 16F, FontStyle.Bold);

    /// <summary>
    /// Makes the theme current and applies its palette to the whole form.
    /// </summary>
    public static void Apply(Form form, AppTheme theme)
    {
        CurrentPalette = theme == AppTheme.Dark ? ColorPalette.Dark : ColorPalette.Light;
        Apply(form, CurrentPalette);
    }

    /// <summary>
    /// Colours a control and all its children. Buttons get the secondary style; grids the grid
    /// style.
    /// </summary>
    public static void Apply(Control control, ColorPalette palette)
    {
        switch (control)
        {
            case Button button:
                StyleButton(button, palette.PanelBackground, palette.Accent, palette.Accent);
                return;
            case DataGridView grid:
                ControlLayout.StyleDataGrid(grid, palette);
                return;
            case TextBoxBase or ComboBox or ListBox or NumericUpDown:
                control.BackColor = palette.InputBackground;
                control.ForeColor = palette.PrimaryText;
                break;
            case Form:
                control.BackColor = palette.FormBackground;
                control.ForeColor = palette.PrimaryText;
                break;
            case MenuStrip or StatusStrip:
                control.BackColor = palette.PanelBackground;
                control.ForeColor = palette.PrimaryText;
                break;
            default:
                control.BackColor = control is Label or CheckBox or RadioButton ? Color.Transparent : palette.PanelBackground;
                control.ForeColor = palette.PrimaryText;
                break;
        }

        foreach (Control child in control.Controls)
        {
            Apply(child, palette);
        }
    }

    /// <summary>
    /// The emphasised (accent) button style.
    /// </summary>
    public static void StylePrimaryButton(Button button, ColorPalette palette) =>
        StyleButton(button, palette.Accent, palette.AccentText, palette.Accent);

    private static void StyleButton(Button button, Color back, Color fore, Color border)
    {
        button.FlatStyle = FlatStyle.Flat;
        // A themed button grows to its text; a fixed-size button that is too small for its text
        // shows no text at all under Mono.
        button.AutoSize = true;
        button.FlatAppearance.BorderColor = border;
        button.FlatAppearance.BorderSize = 1;
        button.UseVisualStyleBackColor = false;
        button.BackColor = back;
        button.ForeColor = fore;
    }

    void IAuthDialogTheme.Apply(Form form) => Apply(form, CurrentPalette);

    void IAuthDialogTheme.Apply(Button button, bool primary)
    {
        if (primary)
        {
            StylePrimaryButton(button, CurrentPalette);
        }
        else
        {
            Apply(button, CurrentPalette);
        }
    }

    AuthPanelColors IAuthDialogTheme.GetPanelColors() => new(CurrentPalette.PanelBackground, CurrentPalette.PrimaryText);
}
