// Stand-in for a hidden text table that is not part of this repository: every member is its own name.
namespace PrivoTro.Models;

internal static class Texts
{
    public const string ArchitectureDefaultBusType = nameof(ArchitectureDefaultBusType);
    public const string NetworkDomainProfileAutomotive = nameof(NetworkDomainProfileAutomotive);
    public const string NetworkHealthStatusHealthy = nameof(NetworkHealthStatusHealthy);
    public const string RoutingValidationStatusValid = nameof(RoutingValidationStatusValid);
}
