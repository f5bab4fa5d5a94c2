/*
 * Drives the Generation tab's panels against a real project context in a temp folder. It covers
 * reload failures, selection flowing from the database panel to the code-generation panel,
 * generation started by loading, and Reset. A validator test uses the shared small database with
 * deliberate mistakes added. The GenerationTestData helpers are shared with the DBC reader and
 * main window tests.
 */
using App.Dialogs;
using Generator.Ui;
using PrivoTro.Models;

namespace PrivoTro.Tests;

/// <summary>A small CAN database and the project context the Generation tab tests share.</summary>
internal static class GenerationTestData
{
    /// <summary>
    /// Each of the two messages has one signal, received by the other ECU, so the validator finds
    /// nothing wrong with this database until a test adds more.
    /// </summary>
    public static NetworkDatabase SmallDatabase()
    {
        NetworkDatabase db = new() { SourceFilePath = "Body.frl" };
        db.Network.NetworkName = "Body";
        db.Ecus.Add(new EcuModel { EcuName = "Engine" });
        db.Ecus.Add(new EcuModel { EcuName = "Dash" });
        db.Messages.Add(new MessageModel { MessageName = "EngineData", CanId = 0x100, Dlc = 8, TransmitterEcu = "Engine" });
        db.Messages.Add(new MessageModel { MessageName = "DashState", CanId = 0x200, Dlc = 8, TransmitterEcu = "Dash" });
        db.Signals.Add(new SignalModel { SignalName = "Rpm", MessageName = "EngineData", StartBit = 7, BitLength = 16, ReceiverEcu = "Dash" });
        db.Signals.Add(new SignalModel { SignalName = "Lamp", MessageName = "DashState", StartBit = 7, BitLength = 8, ReceiverEcu = "Engine" });
        return db;
    }

    /// <summary>Writes a DBC of two ECUs and one message, named with the program's DBC extension.</summary>
    public static string WriteSmallDbc(string folder)
    {
        string path = Path.Combine(folder, "Body" + App.Localization.StringTable.frl());
        File.WriteAllText(path, "BU_: Engine Dash\nBO_ 256 EngineData: 8 Engine\n SG_ Rpm : 0|16@1+ (1,0) [0|0] \"\" Dash\n");
        return path;
    }

    /// <summary>
    /// A GUID-named folder keeps parallel tests from sharing files.
    /// </summary>
    public static string NewTempDir() =>
        Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "privotro-" + Guid.NewGuid().ToString("N"))).FullName;

    /// <summary>
    /// Walks the control tree depth first, yielding each match before the matches inside it and
    /// keeping the Controls order. Callers rely on that order when they take Last().
    /// </summary>
    public static IEnumerable<T> FindAll<T>(Control root) where T : Control =>
        root.Controls.Cast<Control>().SelectMany(child => (child is T found ? [found] : Array.Empty<T>()).Concat(FindAll<T>(child)));
}

/// <summary>The Generation tab's jobs through GenerationPanel and NetworkController, as the main window joins them.</summary>
public sealed class GenerationTabTests : IDisposable
{
    private readonly string tempDir = GenerationTestData.NewTempDir();

    /// <summary>
    /// An IOException while deleting is ignored, so a file still open in the folder does not fail
    /// the test.
    /// </summary>
    public void Dispose()
    {
        try
        {
            Directory.Delete(this.tempDir, true);
        }
        catch (IOException)
        {
        }
    }

    private ProjectContext NewContext() => new(Path.Combine(this.tempDir, "settings.json"));

    [Fact]
    public void Reload_of_an_unknown_extension_or_a_missing_file_fails_with_the_reason()
    {
        ProjectContext context = this.NewContext();
        string unknown = Path.Combine(this.tempDir, "network.xyz");
        File.WriteAllText(unknown, "BU_: Engine");
        context.NetworkDatabase.SourceFilePath = unknown;
        using GenerationPanel panel = new(context);
        int changes = 0;
        // Counts status-change notifications so the test can show that the failure was reported,
        // not only recorded.
        panel.AddStatusChanged((_, _) => changes++);

        // The file exists but its extension names no known loader, so the reload fails on the
        // extension, not on reading.
        panel.PressReload();

        Assert.Equal(NetworkLoadStatus.Failed, context.NetworkDatabase.Status);
        Assert.Null(context.NetworkDatabase.Database);
        ConversionMessage failure = Assert.Single(context.NetworkDatabase.Messages);
        Assert.Equal(ConversionMessageLevel.Error, failure.Level);
        Assert.Contains(".xyz", failure.Text);
        // The only failure message names the extension.
        Assert.True(changes > 0);

        context.NetworkDatabase.SourceFilePath = Path.Combine(this.tempDir, "missing.frl");
        // LoadFromNetwork is called after the path changes and before the second reload.
        panel.LoadFromNetwork();
        panel.PressReload();

        Assert.Equal(NetworkLoadStatus.Failed, context.NetworkDatabase.Status);
        Assert.Contains("missing.frl", Assert.Single(context.NetworkDatabase.Messages).Text);
    }

    [Fact]
    public void The_database_panel_selection_reaches_the_database_and_the_code_generation_selection()
    {
        ProjectContext context = this.NewContext();
        NetworkDatabase db = GenerationTestData.SmallDatabase();
        // UpdateDatabase installs the model directly, without reading a file, so the panel starts
        // with two messages selected.
        context.NetworkDatabase.UpdateDatabase(db);
        using GenerationPanel panel = new(context);
        DatabasePanel databasePanel = Assert.Single(GenerationTestData.FindAll<DatabasePanel>(panel));
        // Last() relies on FindAll's order to take the message list rather than an earlier list
        // box such as the ECU list.
        CheckedListBox messages = GenerationTestData.FindAll<CheckedListBox>(databasePanel).Last();

        messages.SetItemChecked(0, false);

        // Unchecking the list item writes IncludeInGeneration on the same model instance the
        // context holds.
        Assert.False(db.Messages[0].IncludeInGeneration);
        Assert.Equal(1, databasePanel.GetSelectionSummary().SelectedMessageCount);
        CodeGenerationPanel hidden = Assert.Single(GenerationTestData.FindAll<CodeGenerationPanel>(panel));
        // The code-generation panel is never shown here, yet its summary label already follows the
        // new selection.
        Assert.Contains(GenerationTestData.FindAll<Label>(hidden), label => label.Text.Contains("1 of 2 messages"));
    }

    [Fact]
    public void Generate_after_loading_puts_the_generation_result_in_the_status_label()
    {
        ProjectContext context = this.NewContext();
        context.NetworkDatabase.SourceFilePath = GenerationTestData.WriteSmallDbc(this.tempDir);
        // With AutoGenerateOnLoad set, the reload alone starts generation; no Generate press is
        // needed.
        context.CodeGeneration.Options.AutoGenerateOnLoad = true;
        using GenerationPanel panel = new(context);

        panel.PressReload();

        // This context has no signed-in user. Generation ends as Failed, and the label shows the
        // locked status text.
        Assert.Equal(CodeGenerationStatus.Failed, context.CodeGeneration.LastResult?.Status);
        Assert.Contains(GenerationTestData.FindAll<Label>(panel), label => label.Text == App.Localization.StringTable.GenerationLockedStatus());
    }

    [Fact]
    public void Reset_clears_the_database_the_generation_result_and_the_saved_paths()
    {
        ProjectContext context = this.NewContext();
        context.NetworkDatabase.SourceFilePath = Path.Combine(this.tempDir, "Body.frl");
        context.NetworkDatabase.OutputFolderPath = Path.Combine(this.tempDir, "out");
        context.NetworkDatabase.UpdateDatabase(GenerationTestData.SmallDatabase());
        using GenerationPanel panel = new(context);
        // Saving first writes both paths to settings.json, so the Reset must clear them on disk,
        // not only in memory.
        panel.SaveConfiguration();
        // Generate is called only so a LastResult exists for Reset to clear.
        context.CodeGeneration.Generate(null, string.Empty);
        Assert.NotNull(context.CodeGeneration.LastResult);

        panel.PressReset();

        Assert.Null(context.NetworkDatabase.Database);
        Assert.Equal(NetworkLoadStatus.NotLoaded, context.NetworkDatabase.Status);
        Assert.Null(context.CodeGeneration.LastResult);
        Assert.Null(Assert.Single(GenerationTestData.FindAll<DatabasePanel>(panel)).GetDatabase());
        // A fresh store reads the file back, showing that Reset saved the cleared paths.
        AppConfig saved = new AppConfigStore(Path.Combine(this.tempDir, "settings.json")).Current;
        Assert.Equal(string.Empty, saved.LastFile);
        Assert.Equal(string.Empty, saved.LastOutputFolder);
    }

    [Fact]
    public void The_validator_reports_duplicate_ids_signals_outside_their_frame_unknown_receivers_and_broken_multiplexing()
    {
        NetworkDatabase db = GenerationTestData.SmallDatabase();
        // Twin reuses EngineData's 0x100, and with DLC 1 it has only 8 bits of payload.
        db.Messages.Add(new MessageModel { MessageName = "Twin", CanId = 0x100, Dlc = 1, TransmitterEcu = "Engine" });
        // A 16-bit signal cannot fit Twin's 8 bits, and Ghost is not one of the database's ECUs.
        db.Signals.Add(new SignalModel { SignalName = "Wide", MessageName = "Twin", StartBit = 7, BitLength = 16, ReceiverEcu = "Ghost" });
        // Muxed names a multiplexer signal that no signal in DashState provides.
        db.Signals.Add(new SignalModel { SignalName = "Muxed", MessageName = "DashState", StartBit = 15, BitLength = 4, MultiplexerSignal = "NoSuchMux", MultiplexValue = 1 });

        List<ConversionMessage> findings = App.Dbc.DatabaseValidator.CollectDatabaseMessages(db);

        Assert.Contains(findings, f => f.Level == ConversionMessageLevel.Error && f.Text.Contains("0x100") && f.Text.Contains("Twin"));
        Assert.Contains(findings, f => f.Level == ConversionMessageLevel.Warning && f.Text.Contains("Wide (Twin)"));
        Assert.Contains(findings, f => f.Level == ConversionMessageLevel.Error && f.Text.Contains("Wide") && !f.Text.Contains("(Twin)"));
        Assert.Contains(findings, f => f.Level == ConversionMessageLevel.Warning && f.Text.Contains("-> Ghost"));
        Assert.Contains(findings, f => f.Level == ConversionMessageLevel.Error && f.Text.Contains("NoSuchMux"));
        // The original signals must raise no error, so each finding comes only from the added
        // rows.
        Assert.DoesNotContain(findings, f => f.Level == ConversionMessageLevel.Error && (f.Text.Contains("Rpm") || f.Text.Contains("Lamp")));
    }
}
