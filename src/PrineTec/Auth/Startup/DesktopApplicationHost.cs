/*
 * Installs process-wide exception handlers that pass unhandled exceptions to
 * ApplicationErrorPresenter, using the options stored by Configure. Configure calls Disable first,
 * so repeated calls replace the subscriptions rather than duplicate them. The handlers read the
 * static _options only when they fire, so after Disable they do nothing. UI-thread exceptions are
 * reported as Runtime. AppDomain exceptions are reported as Fatal when the runtime is terminating
 * and as Runtime otherwise.
 */
namespace PrineTec.Auth.Startup;
using System.Threading;
using System.Windows.Forms;

public static class DesktopApplicationHost
{
    /// <summary>
    /// Read by both handlers and cleared by Disable.
    /// </summary>
    private static DesktopApplicationHostOptions? _options;
    /// <summary>
    /// Stored so that the same delegate instances can be unsubscribed later.
    /// </summary>
    private static ThreadExceptionEventHandler? _threadHandler;
    private static UnhandledExceptionEventHandler? _domainHandler;

    public static void Configure(DesktopApplicationHostOptions options)
    {
        Disable();
        _options = options;

        // Sends UI-thread exceptions to Application.ThreadException instead of terminating; this
        // must run before any window handle is created or Windows Forms throws. A later call keeps
        // the mode the first call set and still installs the new handlers.
        try
        {
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
        }
        catch (InvalidOperationException)
        {
        }

        _threadHandler = static (_, args) =>
        {
            if (_options is not null)
            {
                ApplicationErrorPresenter.PresentRuntime(_options, args.Exception);
            }
        };

        _domainHandler = static (_, args) =>
        {
            // ExceptionObject has the type object and may hold a value that is not an Exception;
            // such values are ignored.
            if (_options is null || args.ExceptionObject is not Exception exception)
            {
                return;
            }

            if (args.IsTerminating)
            {
                ApplicationErrorPresenter.PresentFatal(_options, exception);
                return;
            }

            ApplicationErrorPresenter.PresentRuntime(_options, exception);
        };

        Application.ThreadException += _threadHandler;
        AppDomain.CurrentDomain.UnhandledException += _domainHandler;
    }

    public static void Disable()
    {
        if (_threadHandler is not null)
        {
            Application.ThreadException -= _threadHandler;
            _threadHandler = null;
        }

        if (_domainHandler is not null)
        {
            AppDomain.CurrentDomain.UnhandledException -= _domainHandler;
            _domainHandler = null;
        }

        _options = null;
    }

    public static bool EnsureMinimumDisplayResolution(string applicationTitle)
        => DisplayResolutionGuard.EnsureMinimumResolution(applicationTitle);
}
