/*
 * Settings read by ApplicationErrorPresenter: the application title, the logging callback, the
 * crash-log switch and the crash-log file name.
 */
namespace PrineTec.Auth.Startup;
public sealed class DesktopApplicationHostOptions
{
    public string ApplicationTitle { get; set; } = "Title ";

    public Action<string, Exception>? LogError { get; set; }

    public bool AppendCrashLog { get; set; }

    public string? CrashLogFileName { get; set; }
}
