using App.Localization;

namespace Configuration;

/// <summary>
/// The CAN code-generation templates that ship with the program: each is a folder below
/// Templates/CodeGeneration, run by the Python back end through its entry script.
/// </summary>
internal sealed class TemplateRegistry
{
    public const string DefaultTemplateId = "Can";

    private const string EntryScript = "generate.py";

    private readonly string root = Path.Combine(TemplateGeneratorBase.DefaultTemplateRoot, "CodeGeneration");

    public GenerationRequest CreateRequest(string templateId) => new()
    {
        TemplateId = templateId,
        BackendKind = StringTable.PythonCommand(),
        EntryScript = EntryScript
    };

    /// <summary>The template's folder, or null when no such template ships.</summary>
    public string? FindTemplateFolder(string templateId)
    {
        string folder = Path.Combine(this.root, templateId);
        return !string.IsNullOrWhiteSpace(templateId) && Directory.Exists(folder) ? folder : null;
    }
}
