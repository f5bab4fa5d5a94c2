namespace App.Dialogs;

public enum LogLevel
{
    Info,
    Warning,
    Error
}

internal static class DebugCtrl
{
    /// <summary>Logs go under the user's local application data folder.</summary>
    public static string LogsDirectory => Path.Combine(AppConfigStore.DataDirectory, "Logs");
}

/// <summary>
/// Colours log lines with ANSI escape codes by level, for reading a log in a terminal. Switched on
/// by the PRIVOTRO_COLOR_LOG environment variable ("1").
/// </summary>
internal static class DebugColorEncoder
{
    public static bool IsEnabled => EnvironmentReader.GetVariable("PRIVOTRO_COLOR_LOG", "0") == "1";

    public static string EncodeText(string line)
    {
        string color = line.Contains($"[{LogLevel.Error}]") ? "31" : line.Contains($"[{LogLevel.Warning}]") ? "33" : "0";
        return $"\u001b[{color}m{line}\u001b[0m";
    }
}
