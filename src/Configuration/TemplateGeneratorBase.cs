using App.Dialogs;
using PrivoTro.Models.Common;

namespace Configuration;

/// <summary>
/// What a module generator produced: the rendered files, the validation they were built from and
/// the messages of the run. Status is set by the run that writes the files.
/// </summary>
internal sealed class GeneratedOutput
{
    public GeneratedOutput(ConfigValidation validation) => this.Validation = validation;

    public ConfigValidation Validation { get; }

    public List<GeneratedCodeFile> Files { get; } = new();

    public List<string> Messages { get; } = new();

    public CodeGenerationStatus Status { get; set; } = CodeGenerationStatus.NotGenerated;
}

/// <summary>
/// Renders every template of a module's template folder (&lt;root&gt;/&lt;TemplateFolderName&gt;/*.template) with
/// the module's values and flags. A configuration with validation errors renders nothing.
/// </summary>
internal abstract class TemplateGeneratorBase
{
    private const string TemplateExtension = ".template";

    public abstract string TemplateFolderName { get; }

    protected abstract string Category { get; }

    protected abstract string ModuleDisplayName { get; }

    /// <summary>The template root that ships with the program.</summary>
    public static string DefaultTemplateRoot => BundleLocator.FindUp("Templates");

    protected GeneratedOutput Generate(
        ConfigValidation validation,
        IReadOnlyDictionary<string, string> values,
        IReadOnlyDictionary<string, bool> flags,
        string? templateRootOverride)
    {
        GeneratedOutput output = new(validation);
        if (validation.HasErrors)
        {
            output.Status = CodeGenerationStatus.Failed;
            output.Messages.Add($"{this.ModuleDisplayName}: generation refused, the configuration has {validation.Errors.Count} error(s).");
            output.Messages.AddRange(validation.Errors);
            return output;
        }

        string folder = Path.Combine(templateRootOverride ?? DefaultTemplateRoot, this.TemplateFolderName);
        if (!Directory.Exists(folder))
        {
            output.Status = CodeGenerationStatus.Failed;
            output.Messages.Add($"{this.ModuleDisplayName}: template folder not found: {folder}");
            return output;
        }

        TemplateRenderer renderer = new();
        foreach (string template in Directory.GetFiles(folder, "*" + TemplateExtension).OrderBy(path => path, StringComparer.OrdinalIgnoreCase))
        {
            string fileName = Path.GetFileNameWithoutExtension(template);
            output.Files.Add(new GeneratedCodeFile
            {
                FileName = fileName,
                RelativePath = fileName,
                FullPath = template,
                Content = renderer.Render(File.ReadAllText(template), values, flags),
                Category = this.Category
            });
        }

        output.Messages.AddRange(validation.Findings.Where(finding => finding.Severity == ConfigValidationSeverity.Warning).Select(finding => finding.ToString()));
        return output;
    }
}
