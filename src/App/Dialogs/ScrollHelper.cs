using System.Windows.Forms;

namespace App.Dialogs;

public static class ScrollHelper
{
    public static void ScrollListBoxToEnd(ListBox logBox)
    {
        // With no items there is no valid index to scroll to, so the method returns early.
        if (logBox.Items.Count == 0)
            return;

        logBox.TopIndex = logBox.Items.Count - 1;
    }

    public static void ScrollListBoxToTop(ListBox logBox)
    {
        if (logBox.Items.Count == 0)
            return;

        logBox.TopIndex = 0;
    }

    public static void ScrollListViewToEnd(ListView logBox)
    {
        if (logBox.Items.Count == 0)
            return;

        // EnsureVisible scrolls the list view just far enough to bring the last item into view.
        logBox.Items[logBox.Items.Count - 1].EnsureVisible();
    }

    public static void ScrollTextToEnd(TextBoxBase logBox)
    {
        // Placing the caret at the text length, then scrolling to it, shows the end of the text.
        // An empty box simply stays at position 0.
        logBox.SelectionStart = logBox.TextLength;
        logBox.ScrollToCaret();
    }
}
