/*
 * Runs CAN code generation on small databases from GenerationTestData, each test with its own
 * temporary folder that Dispose removes. NewContext points a ProjectContext's output folder into
 * that folder and loads a database. The tests then generate through the panels'
 * IGenerationCommands, through context.CodeGeneration, or through GenerationPlanner alone. They
 * check the result, the log, the folders created and the panel labels. In these tests no Python
 * interpreter is found, so each run that reaches the back end ends failed with a last message
 * starting with PythonNotFound, and the checks cover what happens before that point.
 */
using App.Dbc;
using App.Dialogs;
using Configuration;
using Generation;
using Generator.Ui;
using PrivoTro.Models;

namespace PrivoTro.Tests;

/// <summary>The CAN code generation through the panels and the controller, as the main window joins them.</summary>
public sealed class CodeGenerationTests : IDisposable
{
    /// <summary>
    /// The start of the back end's last message when it finds no interpreter.
    /// </summary>
    private const string PythonNotFound = "Python executable was not found.";
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own folder.
    /// </summary>
    private readonly string tempDir = GenerationTestData.NewTempDir();

    public void Dispose()
    {
        try
        {
            // An IOException during cleanup is ignored so it cannot fail a finished test.
            Directory.Delete(this.tempDir, true);
        }
        catch (IOException)
        {
        }
    }

    private string OutputFolder => Path.Combine(this.tempDir, "out");

    private ProjectContext NewContext(NetworkDatabase database)
    {
        // The settings file lives in the test folder, so each test starts from default options.
        ProjectContext context = new(Path.Combine(this.tempDir, "settings.json"));
        context.NetworkDatabase.OutputFolderPath = this.OutputFolder;
        context.NetworkDatabase.UpdateDatabase(database);
        return context;
    }

    [Fact]
    public void Generate_runs_the_pipeline_until_the_Python_interpreter_is_not_found()
    {
        ProjectContext context = this.NewContext(GenerationTestData.SmallDatabase());
        using GenerationPanel panel = new(context);
        int changes = 0;
        // Counts status events, to show the panel reported progress while generating.
        panel.AddStatusChanged((_, _) => changes++);

        ((IGenerationCommands)panel).RunCodeGeneration();

        // The run's result is kept on the context and must be a CodeGenerationResult.
        CodeGenerationResult result = Assert.IsType<CodeGenerationResult>(context.CodeGeneration.LastResult);
        Assert.Equal(CodeGenerationStatus.Failed, result.Status);
        Assert.False(result.Success);
        Assert.StartsWith(PythonNotFound, result.Messages.Last());
        // The report's error (two ECUs selected) is logged without stopping the lenient run.
        Assert.Equal(2, result.ErrorCount);
        Assert.True(changes > 0);
        // The plan, the report and the first job's folders come before the back end; the back end
        // looks for Python before it stages the fixture and the request, so neither is written.
        string canOutput = Path.Combine(this.OutputFolder, context.CodeGeneration.Options.OutputSubfolder);
        // The output directory is the context's output folder joined with the options' subfolder.
        Assert.Equal(canOutput, result.OutputDirectory);
        Assert.True(Directory.Exists(Path.Combine(canOutput, "hic")));
        Assert.True(Directory.Exists(Path.Combine(canOutput, "fpa", "hic", "fwf")));
        // Folders exist, but a search of every subfolder finds no file at all.
        Assert.Empty(Directory.GetFiles(this.OutputFolder, "*", SearchOption.AllDirectories));
    }

    [Fact]
    public void The_staged_fixture_keeps_an_ethernet_bus_type()
    {
        NetworkDatabase db = GenerationTestData.SmallDatabase();
        // Sets the BusType attribute on the first message before exporting.
        db.Messages[0].Attributes["BusType"] = "Ethernet";
        string fixture = Path.Combine(this.tempDir, "fixture.json");

        new NetworkDatabaseExporter().SaveToFile(db, fixture);

        // The exporter writes the bus type in lower case; spaces are removed so the JSON's
        // formatting does not matter.
        Assert.Contains("\"busType\":\"ethernet\"", File.ReadAllText(fixture).Replace(" ", string.Empty));
    }

    [Fact]
    public void The_code_generation_tab_shows_the_selection_after_each_load_and_reset()
    {
        ProjectContext context = new(Path.Combine(this.tempDir, "settings.json"));
        // The loaded database comes from a small DBC written into the test folder.
        context.NetworkDatabase.SourceFilePath = GenerationTestData.WriteSmallDbc(this.tempDir);
        using CodeGenerationPanel codeGenerationTab = new(context);
        using GenerationPanel generationTab = new(context);

        // The reload in one panel updates the label in the other because both share the context;
        // reset brings the counts to zero.
        generationTab.PressReload();
        Assert.Contains(GenerationTestData.FindAll<Label>(codeGenerationTab), label => label.Text == "2 of 2 ECUs and 1 of 1 messages selected");

        generationTab.PressReset();
        Assert.Contains(GenerationTestData.FindAll<Label>(codeGenerationTab), label => label.Text == "0 of 0 ECUs and 0 of 0 messages selected");
    }

    [Fact]
    public void The_free_version_refuses_a_database_over_its_message_or_node_limit()
    {
        NetworkDatabase tooManyMessages = GenerationTestData.SmallDatabase();
        // Adds FreeVersionMaxMessages more messages to the small database, so the total exceeds
        // the limit; their CAN ids run up from 0x300.
        for (int i = 0; i < GenerationLimits.FreeVersionMaxMessages; i++)
        {
            tooManyMessages.Messages.Add(new MessageModel { MessageName = "Extra" + i, CanId = (uint)(0x300 + i), Dlc = 8, TransmitterEcu = "Engine" });
        }

        NetworkDatabase tooManyNodes = GenerationTestData.SmallDatabase();
        // A third ECU, next to Engine and Dash, puts this database over the node limit.
        tooManyNodes.Ecus.Add(new EcuModel { EcuName = "Gateway" });
        GenerationLog log = new();

        // Each refusal returns no plan and logs one error into the shared log, giving two errors
        // in total.
        Assert.Null(new GenerationPlanner().CreatePlan(tooManyMessages, new CodeGenerationOptions(), log));
        Assert.Null(new GenerationPlanner().CreatePlan(tooManyNodes, new CodeGenerationOptions(), log));
        Assert.Equal(2, log.ErrorCount);
        // The message is formatted from the oversized database's message count.
        Assert.Contains(GenerationLimits.FormatNeuronLimitMessage(tooManyMessages.Messages.Count), log.Messages);

        // The code-generation tab's File > Generate shows no message box; the planner refuses there.
        ProjectContext context = this.NewContext(tooManyMessages);
        using CodeGenerationPanel panel = new(context);
        ((IGenerationCommands)panel).RunCodeGeneration();

        // Through the panel, the same planner refusal gives a failed result with the same message.
        Assert.Equal(CodeGenerationStatus.Failed, context.CodeGeneration.LastResult!.Status);
        Assert.Contains(GenerationLimits.FormatNeuronLimitMessage(tooManyMessages.Messages.Count), context.CodeGeneration.LastResult.Messages);
        // The refusal comes before any folder is made, so the output folder is never created.
        Assert.False(Directory.Exists(this.OutputFolder));
    }

    [Fact]
    public void The_planner_runs_the_full_network_once_and_the_split_mode_per_ECU_in_its_own_subfolder()
    {
        NetworkDatabase db = GenerationTestData.SmallDatabase();
        // Excluding the second message leaves only EngineData in the filtered database.
        db.Messages[1].IncludeInGeneration = false;
        GenerationLog log = new();

        GenerationPlan full = new GenerationPlanner().CreatePlan(db, new CodeGenerationOptions(), log)!;
        GenerationPlan split = new GenerationPlanner().CreatePlan(db, new CodeGenerationOptions { Mode = CodeGenerationMode.RxAndTxSplit }, log)!;

        // Full mode has one null target, meaning the whole network, with no ECU subfolders.
        Assert.Equal([null], full.EcuTargets);
        Assert.False(full.UseEcuSubfolders);
        // Split mode targets each ECU in the database's order, each in its own subfolder.
        Assert.Equal(["Engine", "Dash"], split.EcuTargets);
        Assert.True(split.UseEcuSubfolders);
        Assert.Equal("EngineData", Assert.Single(split.FilteredDatabase.Messages).MessageName);

        // Engine sends EngineData and receives nothing of the selection: its split gives only the
        // transmit job, in Engine's subfolder. The run stops at the missing interpreter there.
        ProjectContext context = this.NewContext(db);
        // The mode is set on the context's options, which Generate reads.
        context.CodeGeneration.Options.Mode = CodeGenerationMode.RxAndTxSplit;
        CodeGenerationResult result = context.CodeGeneration.Generate(db, this.OutputFolder);

        // ECU subfolders sit under the output folder's Can folder.
        string engine = Path.Combine(this.OutputFolder, "Can", "Engine");
        Assert.StartsWith(PythonNotFound, result.Messages.Last());
        Assert.True(Directory.Exists(Path.Combine(engine, "hoy")));
        Assert.False(Directory.Exists(Path.Combine(engine, "hov")));
        // Dash's folder is absent because the run ends in Engine's job, before Dash's turn.
        Assert.False(Directory.Exists(Path.Combine(this.OutputFolder, "Can", "Dash")));
    }
}
