/*
 * Checks the primary screen against a minimum resolution and shows warning dialogs for displays
 * that are too small and for window-layout failures. The resolution check and layout-failure
 * detection are independent of each other. ApplicationErrorClassifier calls IsLayoutFailure to
 * choose the layout dialog, and ApplicationErrorPresenter then calls ShowLayoutFailure. Layout
 * failures are recognized only by text in exception messages, so a change in that wording stops
 * the match.
 */
namespace PrineTec.Auth.Startup;
using System.Windows.Forms;
using System.Drawing;

public static class DisplayResolutionGuard
{
    public const int MinimumWidth = 1600;
    public const int MinimumHeight = 900;
    public const int RecommendedWidth = 1920;
    public const int RecommendedHeight = 1080;

    private const string ResolutionDialogTitle = "Display Resolution";
    private const string LayoutDialogTitle = "Window Layout";
    private const string LayoutDialogMessage =
        "The application window layout could not be initialized." +
        "\r\n\r\n" +
        "Resize the main window or reset panel layouts, then restart the application.";

    public static bool EnsureMinimumResolution(string applicationTitle)
    {
        (int width, int height) = GetPrimaryScreenResolution();

        if (IsResolutionSupported(width, height))
        {
            return true;
        }

        ShowResolutionFailure(applicationTitle, width, height);
        return true;
    }

    /// <summary>
    /// Both dimensions must reach the minimum, which is inclusive: 1600x900 passes, and 1920x800
    /// fails on height.
    /// </summary>
    public static bool IsResolutionSupported(int width, int height)
        => width >= MinimumWidth && height >= MinimumHeight;

    public static (int Width, int Height) GetPrimaryScreenResolution()
    {
        // Screen.PrimaryScreen can be null. In that case the recommended size is returned, so the
        // check passes.
        Screen? screen = Screen.PrimaryScreen;
        if (screen is null)
        {
            return (RecommendedWidth, RecommendedHeight);
        }

        // Bounds covers the whole screen, taskbar included, not just the working area.
        Rectangle bounds = screen.Bounds;

        return (bounds.Width, bounds.Height);
    }

    /// <summary>
    /// applicationTitle appears only in the message text. The caption is always the fixed
    /// resolution title.
    /// </summary>
    public static void ShowResolutionFailure(string applicationTitle, int detectedWidth, int detectedHeight)
    {
        string message =
            $"{applicationTitle} requires a larger display resolution." +
            Environment.NewLine + Environment.NewLine +
            $"Detected resolution: {detectedWidth}x{detectedHeight}" +
            Environment.NewLine + Environment.NewLine +
            $"Minimum resolution: {MinimumWidth}x{MinimumHeight}" +
            Environment.NewLine +
            $"Recommended resolution: {RecommendedWidth}x{RecommendedHeight}" +
            Environment.NewLine +
            "The application may not display correctly." +
            Environment.NewLine + Environment.NewLine +
            "Please update your display settings and restart the application.";

        MessageBox.Show(
            message,
            ResolutionDialogTitle,
            MessageBoxButtons.OK,
            MessageBoxIcon.Warning);
    }

    public static bool IsLayoutFailure(Exception? exception)
        => MatchesLayoutFailure(exception);

    public static bool MatchesLayoutFailure(Exception? exception)
    {
        // Walks the exception and each inner exception, and a single match is enough. The
        // comparisons are ordinal and ignore case, so they do not depend on the current culture.
        for (Exception? current = exception; current is not null; current = current.InnerException)
        {
            string message = current.Message;

            if (message.Contains(
                    "DockPanel suite does not work well with a height that is smaller than 200 pixel",
                    StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (message.Contains("PrineTec.DockPanel", StringComparison.OrdinalIgnoreCase) ||
                message.Contains("DockPanelSuite", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // Matches any message that contains "0x0".
            if (message.Contains("0x", StringComparison.OrdinalIgnoreCase) &&
                message.Contains("0x0", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // This test needs both the exception type and the text, whereas the tests above go by
            // the message alone.
            if (current is ArgumentOutOfRangeException &&
                message.Contains(
                    "Value must be greater than zero",
                    StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns false without showing anything for a null or non-layout exception, so the caller can
    /// fall back to another dialog.
    /// </summary>
    public static bool PresentLayoutFailure(string applicationTitle, Exception? exception)
    {
        if (exception is null || !IsLayoutFailure(exception))
        {
            return false;
        }

        ShowLayoutFailure(applicationTitle);
        return true;
    }

    public static void ShowLayoutFailure(string applicationTitle)
    {
        MessageBox.Show(
            LayoutDialogMessage,
            LayoutDialogTitle,
            MessageBoxButtons.OK,
            MessageBoxIcon.Warning);
    }
}
