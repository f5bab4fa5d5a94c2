/*
 * Keeps the program's settings as one JSON file and hands them out as a single live AppConfig
 * object. AppConfigStore loads that object once in its constructor and keeps it for its whole
 * lifetime. Update changes it in place, writes the whole object back and, for a scope other than
 * None, raises ConfigurationChanged with that scope. The sign-in library reaches the same object
 * through the IAuthConfigurationStore and IAuthAppConfiguration members.
 */
using System.Text.Json;
using PrineTec.Auth;
using PrineTec.Auth.Abstractions;

namespace App.Dialogs;

/// <summary>
/// The program's settings, kept as JSON in the user's local application data folder. The sign-in
/// library reads its part through <see cref="IAuthConfigurationStore"/>.
/// </summary>
public sealed class AppConfig : IAuthAppConfiguration
{
    /// <summary>
    /// A property missing from the JSON keeps its initializer value, because the serializer builds
    /// the object with the parameterless constructor and sets only the properties it finds.
    /// </summary>
    public string ToolName { get; set; } = "PrivoTro";

    public string Version { get; set; } = "1.0.0";

    public string ConfigurationName { get; set; } = "Default";

    /// <summary>
    /// Stored as its number (0 Light, 1 Dark), as JsonOptions adds no enum converter.
    /// </summary>
    public AppTheme Theme { get; set; } = AppTheme.Light;

    public string LastFile { get; set; } = string.Empty;

    public string LastOutputFolder { get; set; } = string.Empty;

    public string LastLdfFile { get; set; } = string.Empty;

    public AuthSettings Auth { get; set; } = new();

    public ServiceConnectionSettings Service { get; set; } = new();

    string IAuthAppConfiguration.ProjectName => this.ConfigurationName;
}

/// <summary>
/// The values are separate bits so scopes combine: Appearance | Workspace is 3 and carries both.
/// </summary>
[Flags]
public enum ConfigurationChangeScope
{
    None = 0,
    Appearance = 1,
    Workspace = 2
}

public sealed class ConfigurationChangeEventArgs(ConfigurationChangeScope scope) : EventArgs
{
    public ConfigurationChangeScope Scope { get; } = scope;
}

/// <summary>
/// Loads, changes and saves <see cref="AppConfig"/>. A missing or unreadable file gives the
/// defaults.
/// </summary>
public sealed class AppConfigStore : IAuthConfigurationStore
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
    private readonly string settingsFilePath;

    public AppConfigStore(string? settingsFilePath = null)
    {
        // With no path given, the file is settings.json in DataDirectory.
        this.settingsFilePath = settingsFilePath ?? Path.Combine(DataDirectory, "settings.json");
        this.Current = Load(this.settingsFilePath);
    }

    public static string DataDirectory =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PrivoTro");

    public event EventHandler<ConfigurationChangeEventArgs>? ConfigurationChanged;

    public AppConfig Current { get; }

    /// <summary>
    /// Changes the settings, saves them and, for a scope other than None, tells the window what
    /// to refresh.
    /// </summary>
    public void Update(Action<AppConfig> mutation, ConfigurationChangeScope scope = ConfigurationChangeScope.None)
    {
        // The mutation acts on Current itself, and the save runs for every scope, None included;
        // only the event depends on the scope.
        mutation(this.Current);
        this.Save();
        if (scope != ConfigurationChangeScope.None)
        {
            this.ConfigurationChanged?.Invoke(this, new ConfigurationChangeEventArgs(scope));
        }
    }

    public void Save()
    {
        // Creates the folder on the first save; an existing folder is left as it is.
        Directory.CreateDirectory(this.GetConfigurationDirectoryPath());
        File.WriteAllText(this.settingsFilePath, JsonSerializer.Serialize(this.Current, JsonOptions));
    }

    public ToolIdentity GetIdentity() => new()
    {
        ToolId = this.Current.Auth.ToolId,
        ToolName = this.Current.ToolName,
        ToolVersion = this.Current.Version
    };

    public AuthSettings GetSettings() => this.Current.Auth;

    public string GetConfigurationDirectoryPath() => Path.GetDirectoryName(this.settingsFilePath)!;

    public string GetSettingsFilePath() => this.settingsFilePath;

    /// <summary>
    /// Changes the settings in memory only; the file gets them at the next Save or Update.
    /// </summary>
    void IAuthConfigurationStore.Update(Action<AuthSettings> mutation) => mutation(this.Current.Auth);

    private static AppConfig Load(string path)
    {
        try
        {
            // A missing file and a file holding the JSON literal null both give the defaults; only
            // JsonException is caught here.
            return File.Exists(path) ? JsonSerializer.Deserialize<AppConfig>(File.ReadAllText(path)) ?? new AppConfig() : new AppConfig();
        }
        catch (JsonException)
        {
            return new AppConfig();
        }
    }
}
