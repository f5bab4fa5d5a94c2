/*
 * Turns a classified exception into output for the user. Present asks ApplicationErrorClassifier
 * for a presentation and logs it through the options' LogError callback. Depending on the flags it
 * then hides the dialog, shows the layout-failure dialog, or writes a crash-log entry and shows a
 * message box. The three phase-specific methods only fix the phase argument. Failures while
 * logging and while writing the crash log are swallowed so they cannot stop the dialog.
 */
namespace PrineTec.Auth.Startup;
using System.Windows.Forms;
using System.IO;

public static class ApplicationErrorPresenter
{
    public static bool Present(
        DesktopApplicationHostOptions options,
        Exception exception,
        ApplicationFailurePhase phase)
    {
        ApplicationErrorPresentation presentation = ApplicationErrorClassifier.Classify(exception, phase);

        // Hidden presentations, such as cancellations, are logged but reach neither the crash log
        // nor a dialog.
        if (!presentation.ShowDialog)
        {
            LogError(options, presentation.LogHeadline, exception);
            return true;
        }

        // Layout failures show the guard's fixed text instead of Message and also skip the crash
        // log.
        if (presentation.UseLayoutFailureDialog)
        {
            LogError(options, presentation.LogHeadline, exception);
            DisplayResolutionGuard.ShowLayoutFailure(options.ApplicationTitle);
            return true;
        }

        LogError(options, presentation.LogHeadline, exception);
        // Only this path appends to the crash log. The entry is written before the modal
        // MessageBox blocks the thread.
        AppendCrashLog(options, presentation.LogHeadline, exception);

        MessageBox.Show(
            presentation.Message,
            presentation.DialogTitle,
            MessageBoxButtons.OK,
            presentation.Icon);

        return true;
    }

    public static bool PresentStartup(DesktopApplicationHostOptions options, Exception exception)
        => Present(options, exception, ApplicationFailurePhase.Startup);

    public static bool PresentRuntime(DesktopApplicationHostOptions options, Exception exception)
        => Present(options, exception, ApplicationFailurePhase.Runtime);

    public static bool PresentFatal(DesktopApplicationHostOptions options, Exception exception)
        => Present(options, exception, ApplicationFailurePhase.Fatal);

    private static void LogError(
        DesktopApplicationHostOptions options,
        string headline,
        Exception exception)
    {
        try
        {
            options.LogError?.Invoke(headline, exception);
        }
        catch
        {
            // Diagnostic logging must never prevent the dialog.
        }
    }

    private static void AppendCrashLog(
        DesktopApplicationHostOptions options,
        string headline,
        Exception exception)
    {
        // Writes nothing unless AppendCrashLog is set.
        if (!options.AppendCrashLog)
        {
            return;
        }

        try
        {
            // A null or blank CrashLogFileName falls back to logs.txt.
            string fileName = string.IsNullOrWhiteSpace(options.CrashLogFileName)
                ? "logs.txt"
                : options.CrashLogFileName;

            // Gives LocalApplicationData/PrineTec/Logs/<fileName> with the platform's separator.
            string fullPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "PrineTec",
                "Logs",
                fileName);

            // CreateDirectory does nothing when the folder already exists. If CrashLogFileName is
            // a rooted path, Path.Combine drops the earlier segments, and the entry goes to that
            // path instead.
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);

            // Each entry is a bracketed local timestamp in yyyy-MM-dd HH:mm:ss form, the headline,
            // and the exception's ToString text, which includes the stack trace and inner
            // exceptions. A blank line follows each entry.
            string entry =
                $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] " +
                $"{headline}{Environment.NewLine}{exception}{Environment.NewLine}{Environment.NewLine}";

            File.AppendAllText(fullPath, entry);
        }
        catch
        {
            // Swallow file-system errors during crash-log write.
        }
    }
}
