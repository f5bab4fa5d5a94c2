using Configuration;
using PrivoTro.Models;

namespace App.Dialogs;

/// <summary>
/// The CAN code generation: its options and the last result, shared by the Generation tab and the
/// code-generation tab. A run goes through the pipeline that <see cref="ComponentFactory"/> builds.
/// </summary>
internal sealed class CodeGenerationController
{
    private readonly FileLogger logger;
    private readonly GeneratorComponents components = ComponentFactory.BuildComponents(new ToolSetup());

    public CodeGenerationController(FileLogger logger)
    {
        this.logger = logger;
    }

    public event EventHandler? StatusChanged;

    public CodeGenerationOptions Options { get; } = new();

    public CodeGenerationResult? LastResult { get; private set; }

    /// <summary>Generates the code of the database's selection below the output folder; no database gives a failed result.</summary>
    public CodeGenerationResult Generate(NetworkDatabase? database, string outputFolder)
    {
        GenerationLog log = new();
        CodeGenerationResult result;
        if (database is null)
        {
            log.Error("No network database is loaded.");
            result = CodeGenerationResult.Failed(log.Messages, string.Empty, 0, log.ErrorCount);
        }
        else
        {
            NetworkContext context = new()
            {
                Database = database,
                OutputRoot = outputFolder,
                Options = this.Options
            };
            result = this.components.Pipeline.Generate(context, log);
        }

        foreach (string message in result.Messages)
        {
            this.logger.Log($"CAN: {message}");
        }

        this.LastResult = result;
        this.StatusChanged?.Invoke(this, EventArgs.Empty);
        return result;
    }

    public void Reset()
    {
        this.LastResult = null;
        this.StatusChanged?.Invoke(this, EventArgs.Empty);
    }
}
