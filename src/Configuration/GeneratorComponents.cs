/*
 * Holds the services built by ComponentFactory behind read-only properties, each set once from the
 * primary constructor. Consumers reach the pipeline, configuration, discovery, exporter, parser
 * and templates through one object.
 */
using PrivoTro.Models;

namespace Configuration;

internal sealed class GeneratorComponents(
    ICodeGenerationPipeline pipeline,
    IToolConfiguration configuration,
    IEcuDiscovery ecuDiscovery,
    IExporter exporter,
    DatabaseSerializer parser,
    TemplateRegistry templates)
{
    public ICodeGenerationPipeline Pipeline { get; } = pipeline;

    public IToolConfiguration Configuration { get; } = configuration;

    public IEcuDiscovery EcuDiscovery { get; } = ecuDiscovery;

    public IExporter Exporter { get; } = exporter;

    public DatabaseSerializer Parser { get; } = parser;

    public TemplateRegistry Templates { get; } = templates;
}
