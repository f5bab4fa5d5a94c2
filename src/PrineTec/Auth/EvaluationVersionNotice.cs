/*
 * Shows an informational notice once, owned by the host's dialog window, when the evaluation
 * option is on.
 */
using System.Windows.Forms;
using PrineTec.Auth.Abstractions;

namespace PrineTec.Auth;

internal static class EvaluationVersionNotice
{
    public const string Title = "Evaluation Version";

    public const string Message = "You are using an evaluation version. Some features, analyses, and generated results are limited. Contact PrineTec to access the full version.";

    /// <summary>
    /// When set, this delegate is called instead of the real message box, so the notice can run
    /// without showing any UI.
    /// </summary>
    internal static Func<IWin32Window, string, string, DialogResult>? ShowMessageBoxForTests;

    public static void ShowIfNeeded(IAuthApplicationHost host, ref bool alreadyShown)
    {
        if (!PrineTecAuthOptions.IsEvaluationVersion || alreadyShown)
        {
            return;
        }

        var show = ShowMessageBoxForTests ?? ShowMessageBox;
        show(host.GetDialogOwner(), Message, Title);
        // Set only after the notice is shown. Because the caller owns the flag, passing the same
        // variable again suppresses repeats.
        alreadyShown = true;
    }

    private static DialogResult ShowMessageBox(IWin32Window owner, string text, string caption) =>
        MessageBox.Show(owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
}
