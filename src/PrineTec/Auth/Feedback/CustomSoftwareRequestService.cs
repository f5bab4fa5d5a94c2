using PrineTec.Auth.Abstractions;
using PrineTec.Auth.Forms;
using PrineTec.Auth.Services;

namespace PrineTec.Auth.Feedback;

/// <summary>
/// Shows the custom software request form, as FeedbackService shows the feedback form.
/// </summary>
public sealed class CustomSoftwareRequestService(AuthApiClient api, IAuthConfigurationStore configuration, IAuthDialogTheme theme, IAuthLogger logger)
{
    public DialogResult ShowDialog(IWin32Window owner, Action<Form>? prepareForm = null)
    {
        using var form = new RequestCustomSoftwareForm(api, configuration, theme, logger);
        prepareForm?.Invoke(form);
        return form.ShowDialog(owner);
    }
}
