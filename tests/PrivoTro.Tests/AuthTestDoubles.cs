using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using PrineTec.Auth;
using PrineTec.Auth.Abstractions;

namespace PrivoTro.Tests;

/// <summary>
/// The sign-in stand-in (stubs/auth_server.py) on a free 127.0.0.1 port, with its files in a
/// temporary folder; stopped when the test class is done.
/// </summary>
public sealed class AuthServerFixture : IDisposable
{
    private readonly Process _server;

    public AuthServerFixture()
    {
        // Binding port 0 makes the system choose a free port; the listener is stopped again so the
        // Python server can bind that same number.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        DataDirectory = Path.Combine(Path.GetTempPath(), "auth-server-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataDirectory);
        var script = Path.Combine(FindRoot(), "stubs", "auth_server.py");
        // The script path and the data folder are quoted so paths with spaces arrive as single
        // arguments; the server gets the port first, then the folder.
        _server = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" {port} \"{DataDirectory}\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        })!;
        // Both streams are redirected and read asynchronously into empty handlers, which keeps the
        // pipes drained so the child never blocks on a full output buffer.
        _server.OutputDataReceived += (_, _) => { };
        _server.ErrorDataReceived += (_, _) => { };
        _server.BeginOutputReadLine();
        _server.BeginErrorReadLine();
        BaseUrl = $"http://127.0.0.1:{port}";
        // Retries the connection every 100 ms; attempts 0 to 99 swallow the refusal, and at
        // attempt 100 (about 10 s) the filter no longer matches, so the SocketException escapes
        // and the fixture fails to build.
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                using var client = new TcpClient("127.0.0.1", port);
                break;
            }
            catch (SocketException) when (attempt < 100)
            {
                Thread.Sleep(100);
            }
        }
    }

    public string BaseUrl { get; }

    public string DataDirectory { get; }

    /// <summary>The code the server last sent to this e-mail, read from the file it writes.</summary>
    public string LastCode(string email) =>
        File.ReadAllLines(Path.Combine(DataDirectory, "auth_codes.txt"))
            .Last(line => line.StartsWith(email.ToLowerInvariant() + " ", StringComparison.Ordinal))
            .Split(' ')[1];

    /// <summary>
    /// Returns the raw JSON-lines text; tests search it with Contains or split it on newlines.
    /// </summary>
    public string Submissions() => File.ReadAllText(Path.Combine(DataDirectory, "submissions.jsonl"));

    public void Dispose()
    {
        // Waits for the killed process to exit before deleting its data folder.
        _server.Kill();
        _server.WaitForExit();
        Directory.Delete(DataDirectory, recursive: true);
    }

    private static string FindRoot()
    {
        // Walks up from the test output folder until it reaches a folder that holds
        // stubs/auth_server.py.
        var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        while (!File.Exists(Path.Combine(directory.FullName, "stubs", "auth_server.py")))
        {
            directory = directory.Parent!;
        }

        return directory.FullName;
    }
}

/// <summary>
/// Returns null for the dialog owner and the re-authentication reason. It records ApplyLockState as
/// "locked {isLocked} {email}" and ExitForExpiredSession as "expired {offer} {email}", with an
/// empty email when the user is null, e.g. "expired True ".
/// </summary>
internal sealed class FakeHost : IAuthApplicationHost
{
    public List<string> Calls { get; } = [];

    public string? LockedStatusMessage => "locked";

    public IWin32Window GetDialogOwner() => null!;

    public void ExitForExpiredSession(bool offerAutomaticSessionStart, AuthUser? replacementUser) =>
        Calls.Add($"expired {offerAutomaticSessionStart} {replacementUser?.Email}");

    public string? PromptForReauthenticationReason(AuthUser user) => null;

    public void ApplyLockState(bool isLocked, AuthUser? user) => Calls.Add($"locked {isLocked} {user?.Email}");
}
