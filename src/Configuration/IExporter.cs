namespace Configuration;

/// <summary>
/// Writes generated files below a destination folder.
/// </summary>
internal interface IExporter
{
    WriteResult WriteAll(IReadOnlyList<GeneratedCodeFile> generatedFiles, string destinationFolder, IGenerationLog log);
}
