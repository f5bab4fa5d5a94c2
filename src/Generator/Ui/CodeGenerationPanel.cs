/*
 * Wires a small WinForms view to the project's CodeGenerationController. The mode box and the
 * auto-generate check write straight into the controller's options. The Generate button and the
 * generation commands call the controller with a database and an output folder taken from three
 * resolver delegates. The controller's StatusChanged repaints the status and the message list
 * before the panel passes it on to its own subscribers. The network database's StatusChanged only
 * refreshes the selection line, and LoadFromNetwork copies the options back into the controls and
 * shows the last result.
 */
using App.Dbc;
using App.Dialogs;
using Configuration;
using PrivoTro.Models;

namespace Generator.Ui;

/// <summary>
/// The CAN code generation: the generation mode, the selection it generates from, the last result
/// and its messages. The Generation tab hosts a hidden one and hands it its database, output folder
/// and selection; on the code-generation tab they come from the network controller.
/// </summary>
internal sealed class CodeGenerationPanel : UserControl, IGenerationCommands
{
    private readonly ProjectContext projectContext;
    private readonly ComboBox modeComboBox = new() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
    private readonly CheckBox autoGenerateCheckBox = new() { Text = "Generate after loading", AutoSize = true };
    private readonly Button generateButton = new() { Text = "Generate", AutoSize = true };
    private readonly Label selectionLabel = new() { AutoSize = true };
    private readonly Label statusLabel = new() { AutoSize = true };
    private readonly ListBox messagesList = new() { Dock = DockStyle.Fill, IntegralHeight = false, HorizontalScrollbar = true };

    public CodeGenerationPanel(ProjectContext projectContext)
    {
        this.projectContext = projectContext;
        // These defaults read the project's network database. An object initializer runs after
        // this constructor, so a host that sets the init properties replaces them.
        this.ResolveDatabase = () => projectContext.NetworkDatabase.Database;
        this.ResolveOutputFolder = () => projectContext.NetworkDatabase.OutputFolderPath ?? string.Empty;
        // The summary calls ResolveDatabase when it runs, not now, so a host that replaces only
        // ResolveDatabase still gets a summary of its own database.
        this.ResolveSelectionSummary = () => DatabasePanel.Summarize(this.ResolveDatabase());

        FlowLayoutPanel options = new() { AutoSize = true, Dock = DockStyle.Top, WrapContents = false };
        options.Controls.AddRange([new Label { Text = "Mode:", AutoSize = true, Anchor = AnchorStyles.Left }, this.modeComboBox, this.autoGenerateCheckBox, this.generateButton]);
        TableLayoutPanel layout = new() { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 4 };
        layout.RowStyles.Add(TableStyleFactory.RowAutoSize());
        layout.RowStyles.Add(TableStyleFactory.RowAutoSize());
        layout.RowStyles.Add(TableStyleFactory.RowAutoSize());
        layout.RowStyles.Add(TableStyleFactory.RowPercent());
        layout.Controls.Add(options, 0, 0);
        layout.Controls.Add(this.selectionLabel, 0, 1);
        layout.Controls.Add(this.statusLabel, 0, 2);
        layout.Controls.Add(this.messagesList, 0, 3);
        this.Controls.Add(layout);

        // Every item is a boxed CodeGenerationMode. That is what lets the handler below cast
        // SelectedItem back, and lets LoadFromNetwork select an item by the mode value.
        this.modeComboBox.Items.AddRange(Enum.GetValues(typeof(CodeGenerationMode)).Cast<object>().ToArray());
        this.modeComboBox.SelectedIndexChanged += (_, _) => this.CodeGeneration.Options.Mode = (CodeGenerationMode)this.modeComboBox.SelectedItem!;
        this.autoGenerateCheckBox.CheckedChanged += (_, _) => this.CodeGeneration.Options.AutoGenerateOnLoad = this.autoGenerateCheckBox.Checked;
        this.generateButton.Click += (_, _) => this.Generate();
        this.CodeGeneration.StatusChanged += this.OnCodeGenerationChanged;
        projectContext.NetworkDatabase.StatusChanged += (_, _) => this.RefreshSelection();
    }

    public event EventHandler? StatusChanged;

    public Func<NetworkDatabase?> ResolveDatabase { get; init; }

    public Func<string> ResolveOutputFolder { get; init; }

    public Func<SelectionSummary> ResolveSelectionSummary { get; init; }

    private CodeGenerationController CodeGeneration => this.projectContext.CodeGeneration;

    public void AddStatusChanged(EventHandler handler) => this.StatusChanged += handler;

    public void RemoveStatusChanged(EventHandler handler) => this.StatusChanged -= handler;

    public void Generate()
    {
        // The resolved database may be null here; unlike AutoGenerate, this calls the controller
        // anyway and hands it the null.
        this.CodeGeneration.Generate(this.ResolveDatabase(), this.ResolveOutputFolder());
    }

    /// <summary>The generation after a load: runs only when a database was loaded.</summary>
    public void AutoGenerate()
    {
        NetworkDatabase? database = this.ResolveDatabase();
        if (database is not null)
        {
            this.CodeGeneration.Generate(database, this.ResolveOutputFolder());
        }
    }

    public void ClearResult()
    {
        this.statusLabel.Text = CodeGenerationStatus.NotGenerated.ToStatusText();
        this.messagesList.Items.Clear();
    }

    public void RefreshSelection()
    {
        SelectionSummary selection = this.ResolveSelectionSummary();
        // With 2 of 5 ECUs and 12 of 40 messages included, this reads "2 of 5 ECUs and 12 of 40
        // messages selected".
        this.selectionLabel.Text = $"{selection.SelectedEcuCount} of {selection.TotalEcuCount} ECUs and {selection.SelectedMessageCount} of {selection.TotalMessageCount} messages selected";
    }

    public void LoadFromNetwork()
    {
        // When this changes the selection, SelectedIndexChanged writes the same mode back into the
        // options, which leaves them as they were.
        this.modeComboBox.SelectedItem = this.CodeGeneration.Options.Mode;
        this.autoGenerateCheckBox.Checked = this.CodeGeneration.Options.AutoGenerateOnLoad;
        this.RefreshSelection();
        this.ShowResult();
    }

    public void ApplyTheme()
    {
        ThemeManager.Apply(this, ThemeManager.CurrentPalette);
        ThemeManager.StylePrimaryButton(this.generateButton, ThemeManager.CurrentPalette);
    }

    void IGenerationCommands.NewConfiguration() => this.CodeGeneration.Reset();

    void IGenerationCommands.OpenFile()
    {
    }

    void IGenerationCommands.SaveConfiguration()
    {
    }

    void IGenerationCommands.RunCodeGeneration() => this.Generate();

    private void ShowResult()
    {
        CodeGenerationResult? result = this.CodeGeneration.LastResult;
        // With no result yet, the view falls back to the not-generated status and an empty message
        // list.
        if (result is null)
        {
            this.ClearResult();
            return;
        }

        this.statusLabel.Text = result.Status.ToStatusText();
        // BeginUpdate and EndUpdate hold off repainting while the whole list is replaced.
        // Cast<object> turns the messages into the object array that AddRange takes.
        this.messagesList.BeginUpdate();
        this.messagesList.Items.Clear();
        this.messagesList.Items.AddRange(result.Messages.Cast<object>().ToArray());
        this.messagesList.EndUpdate();
    }

    private void OnCodeGenerationChanged(object? sender, EventArgs e)
    {
        // The view is updated before StatusChanged is passed on, so a subscriber already sees the
        // labels showing the new result.
        this.ShowResult();
        this.StatusChanged?.Invoke(this, EventArgs.Empty);
    }
}
