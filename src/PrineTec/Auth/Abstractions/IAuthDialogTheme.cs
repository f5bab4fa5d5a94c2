/*
 * Declares theming for forms, buttons marked primary or not, and panel colors.
 */
namespace PrineTec.Auth.Abstractions;

public interface IAuthDialogTheme
{
    void Apply(Form form);
    void Apply(Button button, bool primary);
    AuthPanelColors GetPanelColors();
}
