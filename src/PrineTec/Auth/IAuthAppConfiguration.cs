/*
 * Declares read-only tool name, version and project name, plus settable auth and service settings.
 */
namespace PrineTec.Auth;

public interface IAuthAppConfiguration
{
    string ToolName { get; }

    string Version { get; }

    string ProjectName { get; }

    AuthSettings Auth { get; set; }

    ServiceConnectionSettings Service { get; set; }
}
