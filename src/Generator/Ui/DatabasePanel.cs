/*
 * Lists the ECUs and messages of a NetworkDatabase in two checked lists. Each check change is
 * written straight into the matching model's IncludeInGeneration, and then SelectionChanged is
 * raised. SetDatabase rebuilds both lists with the binding flag set, so filling them does not
 * write back. ReadDatabase and GetDatabase both return the database held, and Summarize counts it
 * for a selection line.
 */
using App.Dbc;
using App.Dialogs;
using PrivoTro.Models;

namespace Generator.Ui;

/// <summary>
/// Shows the loaded CAN database's ECUs and messages with a check box each; a check is the item's
/// IncludeInGeneration and is written into the database as it changes.
/// </summary>
internal sealed class DatabasePanel : UserControl
{
    private readonly CheckedListBox ecuList = new() { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
    private readonly CheckedListBox messageList = new() { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
    private NetworkDatabase? database;
    /// <summary>
    /// True while SetDatabase fills the lists, so any ItemCheck raised then is ignored.
    /// </summary>
    private bool binding;

    public DatabasePanel()
    {
        TableLayoutPanel layout = new() { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 2 };
        layout.ColumnStyles.Add(TableStyleFactory.ColumnPercent(35));
        layout.ColumnStyles.Add(TableStyleFactory.ColumnPercent(65));
        layout.RowStyles.Add(TableStyleFactory.RowAutoSize());
        layout.RowStyles.Add(TableStyleFactory.RowPercent());
        layout.Controls.Add(new Label { Text = "ECUs", AutoSize = true }, 0, 0);
        layout.Controls.Add(new Label { Text = "Messages", AutoSize = true }, 1, 0);
        layout.Controls.Add(this.ecuList, 0, 1);
        layout.Controls.Add(this.messageList, 1, 1);
        this.Controls.Add(layout);
        this.ecuList.ItemCheck += this.OnItemCheck;
        this.messageList.ItemCheck += this.OnItemCheck;
    }

    public event EventHandler? SelectionChanged;

    public void ApplyTheme()
    {
        ThemeManager.Apply(this, ThemeManager.CurrentPalette);
    }

    public void SetDatabase(NetworkDatabase? database)
    {
        this.database = database;
        this.binding = true;
        this.ecuList.BeginUpdate();
        this.messageList.BeginUpdate();
        this.ecuList.Items.Clear();
        this.messageList.Items.Clear();
        // A null database leaves both lists empty. Items go in database order, which lets
        // OnItemCheck use an item's index as its index into Ecus or Messages.
        foreach (EcuModel ecu in database?.Ecus ?? [])
        {
            this.ecuList.Items.Add(ecu.EcuName, ecu.IncludeInGeneration);
        }

        foreach (MessageModel message in database?.Messages ?? [])
        {
            // The CAN id is shown in upper-case hex, so a message named EngineData with CanId 419
            // reads "EngineData (0x1A3)".
            this.messageList.Items.Add($"{message.MessageName} (0x{message.CanId:X})", message.IncludeInGeneration);
        }

        // EndUpdate comes before binding is cleared, so the whole refill stays inside the guarded
        // span.
        this.ecuList.EndUpdate();
        this.messageList.EndUpdate();
        this.binding = false;
    }

    /// <summary>The database with the panel's selection; the checks are already written into it.</summary>
    public NetworkDatabase? ReadDatabase() => this.database;

    public NetworkDatabase? GetDatabase() => this.database;

    public SelectionSummary GetSelectionSummary() => Summarize(this.database);

    /// <summary>
    /// A null database gives a default SelectionSummary. Otherwise the ECU counts are read from the
    /// models' flags, and the selected message count and ECU names come from DatabaseStatistics.
    /// </summary>
    internal static SelectionSummary Summarize(NetworkDatabase? database) => database is null
        ? new SelectionSummary()
        : new SelectionSummary
        {
            SelectedEcuCount = database.Ecus.Count(static ecu => ecu.IncludeInGeneration),
            TotalEcuCount = database.Ecus.Count,
            SelectedMessageCount = DatabaseStatistics.CountNeurons(database),
            TotalMessageCount = database.Messages.Count,
            SelectedEcuNames = DatabaseStatistics.GetNodes(database)
        };

    /// <summary>ItemCheck comes before the check changes, so the new value is taken from the event.</summary>
    private void OnItemCheck(object? sender, ItemCheckEventArgs e)
    {
        if (this.binding || this.database is null)
        {
            return;
        }

        bool include = e.NewValue == CheckState.Checked;
        // Any sender other than the ECU list is taken to be the message list, since these two
        // lists are the only ones this handler is attached to.
        if (sender == this.ecuList)
        {
            this.database.Ecus[e.Index].IncludeInGeneration = include;
        }
        else
        {
            this.database.Messages[e.Index].IncludeInGeneration = include;
        }

        this.SelectionChanged?.Invoke(this, EventArgs.Empty);
    }
}
