/*
 * Names the export formats offered for architecture and routing diagrams.
 */
namespace PrivoTro.Models;

public enum ArchitectureDiagramExportFormat
{
    RoutingCsv,
    RoutingExcel,
    RoutingHtml,
    RoutingGatewayCore,
    Txt,
    Png,
    Html
}
