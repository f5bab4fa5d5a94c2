/*
 * Immutable result of ApplicationErrorClassifier: the dialog title and message, the log headline,
 * the icon, and two flags that choose ApplicationErrorPresenter's path.
 */
namespace PrineTec.Auth.Startup;
using System.Windows.Forms;

public sealed class ApplicationErrorPresentation
{
    public required string DialogTitle { get; init; }

    public required string Message { get; init; }

    public string LogHeadline { get; init; } = "Startup failed";

    public MessageBoxIcon Icon { get; init; } = MessageBoxIcon.Error;

    public bool ShowDialog { get; init; } = true;

    public bool UseLayoutFailureDialog { get; init; }
}
