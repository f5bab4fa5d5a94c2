/*
 * Builds the generator's services by hand and wires them into the code generation pipeline. It
 * then bundles the pipeline with the configuration, ECU discovery, writer, parser and template
 * registry into one returned object.
 */
using Generation;
using App.Dialogs;

namespace Configuration;

internal static class ComponentFactory
{
    public static GeneratorComponents BuildComponents(ToolSetup setup)
    {
        NetworkParser parser = new();
        NetworkDatabaseExporter exporter = new();
        ProcessRunner processRunner = new();
        PythonLocator pythonLocator = new();
        // One registry instance goes both into the pipeline and into the returned components.
        // Callers and generation therefore share the same object.
        TemplateRegistry templates = new();
        // The same reporter is shared by the code generator and the pipeline.
        ConversionReporter reporter = new();
        TemplateResolver resolver = new(
            [
                new CodeGenerator(exporter, processRunner, pythonLocator, reporter),
            ]);

        CodeGenerationPipeline pipeline = new(
            new GenerationPlanner(),
            reporter,
            new DbcFileProducer(),
            templates,
            resolver,
            new GeneratedFileReader(),
            new FileHeaderInjector());

        return new GeneratorComponents(
            pipeline,
            new ToolConfiguration(setup),
            new EcuNameCollector(),
            new GeneratedFileWriter(),
            parser,
            templates);
    }
}
