using System.Windows.Forms;
using PrineTec.Auth.Abstractions;
using PrineTec.Auth.Forms;
using PrineTec.Auth.Services;

namespace PrineTec.Auth.Feedback;

public sealed class FeedbackService
{
    /// <summary>
    /// Default success message for a received feedback submission.
    /// </summary>
    public const string DefaultSuccessMessage =
        "Thank you for your feedback. Your submission has been received.";

    private readonly AuthApiClient _api;
    private readonly IAuthConfigurationStore _configuration;
    private readonly IAuthDialogTheme _theme;
    private readonly IAuthLogger _logger;

    /// <summary>
    /// The dependencies are handed on to every form this service creates.
    /// </summary>
    public FeedbackService(AuthApiClient api, IAuthConfigurationStore configuration, IAuthDialogTheme theme, IAuthLogger logger)
    {
        _api = api;
        _configuration = configuration;
        _theme = theme;
        _logger = logger;
    }

    /// <summary>
    /// Shows the submit feedback form. <paramref name="prepareForm"/> lets the caller adjust the form before it is shown.
    /// </summary>
    public DialogResult ShowDialog(IWin32Window owner, Action<Form>? prepareForm = null)
    {
        // A new form is built for each call and disposed when the modal dialog closes.
        using var form = new SubmitFeedbackForm(_api, _configuration, _theme, _logger);
        // Runs before ShowDialog, so changes the caller makes are visible from the first paint.
        prepareForm?.Invoke(form);
        return form.ShowDialog(owner);
    }
}
