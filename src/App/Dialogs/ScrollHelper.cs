/*
 * Scrolls list and text controls to their first or last entries, and returns without action when a
 * list is empty.
 */
using System.Windows.Forms;

namespace App.Dialogs;

public static class ScrollHelper
{
    public static void ScrollListBoxToEnd(ListBox listBox)
    {
        if (listBox.Items.Count == 0)
            return;

        listBox.TopIndex = listBox.Items.Count - 1;
    }

    public static void ScrollListBoxToTop(ListBox listBox)
    {
        if (listBox.Items.Count == 0)
            return;

        listBox.TopIndex = 0;
    }

    public static void ScrollListViewToEnd(ListView listView)
    {
        if (listView.Items.Count == 0)
            return;

        // EnsureVisible on the last item scrolls the list view just far enough to show it.
        listView.Items[listView.Items.Count - 1].EnsureVisible();
    }

    public static void ScrollTextToEnd(TextBoxBase textBox)
    {
        // Placing the caret after the last character gives ScrollToCaret the end to scroll to. An
        // empty box gives position 0.
        textBox.SelectionStart = textBox.TextLength;
        textBox.ScrollToCaret();
    }
}
