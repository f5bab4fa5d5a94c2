/*
 * Maps an exception and a failure phase to an ApplicationErrorPresentation that holds the dialog
 * title, message, icon and log headline. Classify tests in a fixed order: null first, then layout
 * failures anywhere in the inner-exception chain, then cancellation of the outer exception, and
 * only then the type of the innermost exception. Each typed builder builds its message from
 * PhaseIntro, text for its own type and ContinueGuidance. Null input and unlisted types fall back
 * to GenericFailure, whose wording depends on the phase alone. The class keeps no state, so calls
 * do not affect one another.
 */
namespace PrineTec.Auth.Startup;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Windows.Forms;

internal static class ApplicationErrorClassifier
{
    /// <summary>
    /// Falls back to GenericFailure for a null exception and for any root type that the switch
    /// below does not list.
    /// </summary>
    public static ApplicationErrorPresentation Classify(
        Exception? exception,
        ApplicationFailurePhase phase)
    {
        if (exception is null)
        {
            // A null exception gets the phase's generic title and the detail text "Unknown error".
            return GenericFailure(phase, exception);
        }

        // This test runs before Unwrap because the guard walks the whole chain itself and may
        // match on an outer message. Message stays empty because the presenter shows the guard's
        // fixed layout text whenever UseLayoutFailureDialog is set.
        if (DisplayResolutionGuard.IsLayoutFailure(exception))
        {
            return new ApplicationErrorPresentation
            {
                DialogTitle = "Window Layout",
                Message = string.Empty,
                UseLayoutFailureDialog = true,
                LogHeadline = "Window layout could not be initialized",
                ShowDialog = true
            };
        }

        // Only the outer exception is tested, so TaskCanceledException and other
        // OperationCanceledException subclasses are hidden here. A cancellation wrapped inside
        // another exception reaches Unwrap instead and, since no arm matches it, falls to
        // GenericFailure.
        if (IsHandledCancellation(exception))
        {
            // With ShowDialog false the presenter only logs the headline, with no dialog and no
            // crash-log entry.
            return new ApplicationErrorPresentation
            {
                DialogTitle = string.Empty,
                Message = string.Empty,
                ShowDialog = false,
                LogHeadline = "Operation was canceled"
            };
        }

        // Classification uses the innermost exception. For example, an exception that wraps a
        // FileNotFoundException is reported as Missing File. For an AggregateException, only its
        // first inner exception is followed.
        Exception root = Unwrap(exception);
        // FileNotFoundException and DirectoryNotFoundException derive from IOException, so their
        // arms must stay above the IOException arm, which matches them too. The default arm passes
        // the outer exception rather than root, so the detail text shows the outer message.
        return root switch
        {
            FileNotFoundException file => MissingFile(root, file, phase),
            DirectoryNotFoundException directory => MissingDirectory(root, directory, phase),
            UnauthorizedAccessException unauthorized => AccessDenied(root, unauthorized, phase),
            IOException io => FileSystemError(root, io, phase),
            HttpRequestException httpFailure => NetworkFailure(root, httpFailure, phase),
            WebException webException => NetworkFailure(root, webException, phase),
            JsonException json => InvalidJson(root, json, phase),
            InvalidDataException invalidData => InvalidData(root, invalidData, phase),
            FormatException format => InvalidFormat(root, format, phase),
            OutOfMemoryException memory => MemoryFailure(root, memory, phase),
            TypeInitializationException typeInit => TypeInitializationFailure(root, typeInit, phase),
            _ => GenericFailure(phase, exception)
        };
    }

    private static bool IsHandledCancellation(Exception exception)
        => exception is OperationCanceledException;

    private static ApplicationErrorPresentation MissingFile(
        Exception original,
        FileNotFoundException exception,
        ApplicationFailurePhase phase)
    {
        // FileName can be null or blank when the exception was raised without a path, and a
        // generic sentence is shown in its place.
        string fileName = string.IsNullOrWhiteSpace(exception.FileName)
            ? "The referenced file could not be found."
            : exception.FileName;

        return new ApplicationErrorPresentation
        {
            DialogTitle = "Missing File",
            Message =
                $"{PhaseIntro(phase)}.{Environment.NewLine}{Environment.NewLine}" +
                $"Missing file:{fileName}{Environment.NewLine}{Environment.NewLine}" +
                $"{ContinueGuidance(original)}",
            LogHeadline = "Missing file",
            Icon = MessageBoxIcon.Warning
        };
    }

    private static ApplicationErrorPresentation MissingDirectory(
        Exception original,
        DirectoryNotFoundException exception,
        ApplicationFailurePhase phase)
        => new()
        {
            DialogTitle = "Missing Folder",
            Message =
                $"{PhaseIntro(phase)}.{Environment.NewLine}{Environment.NewLine}" +
                $"{exception.Message}{Environment.NewLine}{Environment.NewLine}" +
                $"{ContinueGuidance(original)}",
            LogHeadline = "Missing folder",
            Icon = MessageBoxIcon.Warning
        };

    private static ApplicationErrorPresentation AccessDenied(
        Exception original,
        UnauthorizedAccessException exception,
        ApplicationFailurePhase phase)
        => new()
        {
            DialogTitle = "Access Denied",
            Message =
                $"{PhaseIntro(phase)}.{Environment.NewLine}{Environment.NewLine}" +
                $"{exception.Message}{Environment.NewLine}{Environment.NewLine}" +
                $"{ContinueGuidance(original)}",
            LogHeadline = "Access denied",
            Icon = MessageBoxIcon.Warning
        };

    private static ApplicationErrorPresentation FileSystemError(
        Exception original,
        IOException exception,
        ApplicationFailurePhase phase)
        => new()
        {
            DialogTitle = "File System Error",
            Message =
                $"{PhaseIntro(phase)}.{Environment.NewLine}{Environment.NewLine}" +
                $"{exception.Message}{Environment.NewLine}{Environment.NewLine}" +
                $"{ContinueGuidance(original)}",
            LogHeadline = "File system error",
            Icon = MessageBoxIcon.Error
        };

    /// <summary>
    /// HttpRequestException and WebException both use this builder, which is why the parameter has
    /// the plain Exception type.
    /// </summary>
    private static ApplicationErrorPresentation NetworkFailure(
        Exception original,
        Exception exception,
        ApplicationFailurePhase phase)
        => new()
        {
            DialogTitle = "Network Error",
            Message =
                $"{PhaseIntro(phase)}.{Environment.NewLine}{Environment.NewLine}" +
                $"A network request failed.{Environment.NewLine}{Environment.NewLine}" +
                $"{exception.Message}{Environment.NewLine}{Environment.NewLine}" +
                $"{ContinueGuidance(original)}",
            LogHeadline = "Network request failed",
            Icon = MessageBoxIcon.Warning
        };

    private static ApplicationErrorPresentation InvalidJson(
        Exception original,
        JsonException exception,
        ApplicationFailurePhase phase)
        => new()
        {
            DialogTitle = "Invalid JSON",
            Message =
                $"{PhaseIntro(phase)}The application could not parse a JSON file or payload.{Environment.NewLine}{Environment.NewLine}" +
                $"{exception.Message}{Environment.NewLine}{Environment.NewLine}" +
                $"{ContinueGuidance(original)}",
            LogHeadline = "JSON parse failure",
            Icon = MessageBoxIcon.Error
        };

    private static ApplicationErrorPresentation InvalidData(
        Exception original,
        InvalidDataException exception,
        ApplicationFailurePhase phase)
        => new()
        {
            DialogTitle = "Invalid Data",
            Message =
                $"{PhaseIntro(phase)}.{Environment.NewLine}{Environment.NewLine}" +
                $"{exception.Message}{Environment.NewLine}{Environment.NewLine}" +
                $"{ContinueGuidance(original)}",
            LogHeadline = "Invalid data",
            Icon = MessageBoxIcon.Error
        };

    private static ApplicationErrorPresentation InvalidFormat(
        Exception original,
        FormatException exception,
        ApplicationFailurePhase phase)
        => new()
        {
            DialogTitle = "Invalid Format",
            Message =
                $"{PhaseIntro(phase)}.{Environment.NewLine}{Environment.NewLine}" +
                $"{exception.Message}{Environment.NewLine}{Environment.NewLine}" +
                $"{ContinueGuidance(original)}",
            LogHeadline = "Invalid format",
            Icon = MessageBoxIcon.Warning
        };

    private static ApplicationErrorPresentation MemoryFailure(
        Exception original,
        OutOfMemoryException exception,
        ApplicationFailurePhase phase)
        => new()
        {
            DialogTitle = "Out of Memory",
            Message =
                $"{PhaseIntro(phase)}.{Environment.NewLine}{Environment.NewLine}" +
                $"The system ran out of memory.{Environment.NewLine}{Environment.NewLine}" +
                $"{exception.Message}{Environment.NewLine}{Environment.NewLine}" +
                $"{ContinueGuidance(original)}",
            LogHeadline = "Out of memory",
            Icon = MessageBoxIcon.Error
        };

    /// <summary>
    /// This is the only typed builder whose title changes with the phase: Fatal gives "Fatal
    /// Error".
    /// </summary>
    private static ApplicationErrorPresentation TypeInitializationFailure(
        Exception original,
        TypeInitializationException exception,
        ApplicationFailurePhase phase)
        => new()
        {
            DialogTitle = phase == ApplicationFailurePhase.Fatal
                ? "Fatal Error"
                : "Startup Error",
            Message =
                $"{PhaseIntro(phase)}A type initializer failed.{Environment.NewLine}{Environment.NewLine}" +
                $"{exception.Message}{Environment.NewLine}{Environment.NewLine}" +
                $"{ContinueGuidance(original)}",
            LogHeadline = "Type initializer failure",
            Icon = MessageBoxIcon.Error
        };

    /// <summary>
    /// Receives the original, possibly wrapped exception rather than the root, and accepts null.
    /// </summary>
    private static ApplicationErrorPresentation GenericFailure(
        ApplicationFailurePhase phase,
        Exception? exception)
    {
        // Startup and Fatal have their own titles, and every other phase uses the runtime title.
        string title = phase switch
        {
            ApplicationFailurePhase.Startup => "Startup Error",
            ApplicationFailurePhase.Fatal => "Fatal Error",
            _ => "Runtime Error"
        };

        string intro = phase switch
        {
            ApplicationFailurePhase.Startup =>
                "The application could not start cleanly",
            ApplicationFailurePhase.Fatal =>
                "The application stopped unexpectedly",
            _ =>
                "The application hit an unexpected error"
        };

        // Takes the message from the outer exception. When the exception is null, "Unknown error"
        // is used instead.
        string detail = exception?.Message ?? "Unknown error";

        // Runtime failures get a warning icon, and Startup and Fatal get an error icon.
        // LogHeadline reuses the intro sentence.
        return new ApplicationErrorPresentation
        {
            DialogTitle = title,
            Message =
                $"{intro}{Environment.NewLine}{Environment.NewLine}" +
                $"{detail}{Environment.NewLine}{Environment.NewLine}" +
                $"{ContinueGuidance(exception)}",
            LogHeadline = intro,
            Icon = phase == ApplicationFailurePhase.Runtime
                ? MessageBoxIcon.Warning
                : MessageBoxIcon.Error
        };
    }

    /// <summary>
    /// For Startup and Fatal, returns the intro sentence followed by two line breaks. For Runtime
    /// and any other phase it returns an empty string.
    /// </summary>
    private static string PhaseIntro(ApplicationFailurePhase phase)
        => phase switch
        {
            ApplicationFailurePhase.Startup =>
                "The application could not start cleanly" + Environment.NewLine + Environment.NewLine,
            ApplicationFailurePhase.Fatal =>
                "The application stopped unexpectedly" + Environment.NewLine + Environment.NewLine,
            _ => string.Empty
        };

    /// <summary>
    /// Returns the same sentence for every exception.
    /// </summary>
    private static string ContinueGuidance(Exception? exception)
        => "Please review startup configuration and prerequisites before retrying.";

    /// <summary>
    /// Follows InnerException until it is null and returns the last exception reached. An exception
    /// with no inner exception is returned unchanged. Example: A wrapping B wrapping C returns C.
    /// </summary>
    private static Exception Unwrap(Exception exception)
    {
        Exception current = exception;
        while (current.InnerException is not null)
        {
            current = current.InnerException;
        }

        return current;
    }
}
