/*
 * Declares reading identity, settings and configuration paths, changing settings through a
 * callback, and saving them.
 */
namespace PrineTec.Auth.Abstractions;

public interface IAuthConfigurationStore
{
    ToolIdentity GetIdentity();
    AuthSettings GetSettings();
    string GetConfigurationDirectoryPath();
    string GetSettingsFilePath();
    void Update(Action<AuthSettings> mutation);
    void Save();
}
