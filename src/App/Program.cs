using App.Dialogs;
using PrineTec.Auth;
using PrineTec.Auth.Startup;

namespace App;

internal static class Program
{
    private const string ApplicationTitle = "PrivoTro";

    /// <summary>
    /// Unhandled errors go to the error presenter from the start; sign-in starts when the main
    /// window is shown.
    /// </summary>
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        ProjectContext? context = null;
        DesktopApplicationHost.Configure(new DesktopApplicationHostOptions
        {
            ApplicationTitle = ApplicationTitle,
            LogError = (headline, exception) => context?.Logging.LogError(headline, exception),
            AppendCrashLog = true,
            CrashLogFileName = "crash.log"
        });
        DesktopApplicationHost.EnsureMinimumDisplayResolution(ApplicationTitle);
        PrineTecAuthOptions.IsEvaluationVersion = EditionRuntime.EvaluationEnabled;
        context = new ProjectContext();
        Application.Run(new MainForm(context));
    }
}
