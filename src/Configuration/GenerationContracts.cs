using PrivoTro.Models;

namespace Configuration;

/// <summary>Runs one CAN code generation from a network database to the files below the output root.</summary>
internal interface ICodeGenerationPipeline
{
    CodeGenerationResult Generate(NetworkContext context, IGenerationLog log, CancellationToken cancellationToken = default);
}

internal interface IGenerationPlanner
{
    GenerationPlan? CreatePlan(NetworkDatabase database, CodeGenerationOptions options, IGenerationLog log);
}

internal interface IConversionReporter
{
    ConversionReport CreateReport(NetworkDatabase db);

    ConversionReport CreateDetailedReport(NetworkDatabase db);

    bool WriteReport(ConversionReport report, ValidationMode mode, IGenerationLog log);
}

internal interface IGeneratedFileReader
{
    IReadOnlyList<GeneratedCodeFile> ReadFiles(string generatedDirectory, string relativeBase);
}

internal interface IFileHeaderInjector
{
    IReadOnlyList<GeneratedCodeFile> InjectHeaders(IReadOnlyList<GeneratedCodeFile> generatedFiles);
}

/// <summary>A code-generation back end; the resolver picks the first one that supports a template.</summary>
internal interface ICodeGenerator
{
    string BackendKind { get; }

    bool IsSupported(GenerationRequest template);

    bool Generate(
        ConversionJob job,
        CodeGenerationOptions options,
        GenerationRequest template,
        string templateDirectory,
        IGenerationLog log,
        CancellationToken cancellationToken = default);
}

/// <summary>Writes the normalised JSON fixture of a database that the back end reads.</summary>
internal interface IDatabaseExporter
{
    void SaveToFile(NetworkDatabase database, string outputJsonPath);
}

internal interface IDatabaseFileWriter
{
    void Write(NetworkDatabase database, string path);
}

internal interface IEcuDiscovery
{
    IReadOnlyList<string> DiscoverEcuNames(NetworkDatabase? database);
}

internal interface IToolConfiguration
{
    ToolSetup Setup { get; }
}

/// <summary>Reads a network database file and writes a database back as text.</summary>
internal abstract class DatabaseSerializer
{
    public abstract NetworkDatabase Parse(string path);

    public abstract string Serialize(NetworkDatabase database, bool indent = true);
}
