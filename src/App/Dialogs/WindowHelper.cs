using System.Diagnostics;

namespace App.Dialogs;

internal static class WindowHelper
{
    /// <summary>
    /// Brings a window back to its normal state and onto a screen, centred on the primary screen
    /// when its bounds lie on none.
    /// </summary>
    public static void Restore(Form form)
    {
        form.WindowState = FormWindowState.Normal;
        if (!Screen.AllScreens.Any(screen => screen.WorkingArea.IntersectsWith(form.Bounds)))
        {
            form.StartPosition = FormStartPosition.CenterScreen;
        }
    }
}

internal static class ImageLoader
{
    /// <summary>
    /// Prepares a header control of the window: a picture box zooms its image and logs a missing
    /// one when the window is shown; a link label opens its link.
    /// </summary>
    public static void Configure(Control control, Form owner, FileLogger logger)
    {
        if (control is PictureBox pictureBox)
        {
            pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            owner.Shown += (_, _) =>
            {
                if (pictureBox.Image is null)
                {
                    logger.LogWarning($"No image is set for '{pictureBox.Name}'.");
                }
            };
        }
        else if (control is LinkLabel linkLabel)
        {
            linkLabel.LinkClicked += (_, e) => InputValidator.TryOpenUrl(e.Link?.LinkData as string ?? linkLabel.Text, owner);
        }
    }
}

internal static class InputValidator
{
    /// <summary>
    /// Opens an http or https address in the desktop's browser. Anything else, or a browser that
    /// can't be started, is reported to the user and gives false.
    /// </summary>
    public static bool TryOpenUrl(string url, IWin32Window owner)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out Uri? uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            MessageBox.Show(owner, $"'{url}' is not a web address.", "Open link", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        try
        {
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
            return true;
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException or FileNotFoundException)
        {
            MessageBox.Show(owner, $"The browser could not be started: {ex.Message}", "Open link", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }
    }
}

/// <summary>
/// The program's window icon: Resources/Images/app.ico when it ships, else the system default.
/// </summary>
public sealed class AppIcon
{
    private readonly Icon? icon;

    public AppIcon()
    {
        string path = BundleLocator.FindUp("Resources", "Images", "app.ico");
        this.icon = File.Exists(path) ? new Icon(path) : null;
    }

    public void ApplyTo(Form form)
    {
        if (this.icon is not null)
        {
            form.Icon = this.icon;
        }
    }
}

internal static class SplitterHelper
{
    /// <summary>
    /// Gives the first panel the ratio of the split's size once the split has room for both
    /// minimum sizes; before that the minimums can't be set without an exception.
    /// </summary>
    public static void SetInitialSplit(SplitContainer split, float ratio, int panel1MinSize, int panel2MinSize)
    {
        void Arrange(object? sender, EventArgs e)
        {
            int length = split.Orientation == Orientation.Horizontal ? split.Height : split.Width;
            if (length < panel1MinSize + panel2MinSize + split.SplitterWidth)
            {
                return;
            }

            split.SizeChanged -= Arrange;
            split.Panel1MinSize = panel1MinSize;
            split.Panel2MinSize = panel2MinSize;
            split.SplitterDistance = Math.Max(panel1MinSize, Math.Min((int)(length * ratio), length - panel2MinSize - split.SplitterWidth));
        }

        split.SizeChanged += Arrange;
    }
}
