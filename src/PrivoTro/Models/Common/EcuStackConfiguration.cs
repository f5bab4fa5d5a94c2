/*
 * Bundles one configuration for each of the six modules into a single object. Every property must
 * be set when the object is created and cannot be reassigned afterwards. CreateDefault fills it
 * from BaselineConfigurations, and Clone builds a new stack from each module's own copy method.
 */
using PrivoTro.Models.BswM;
using PrivoTro.Models.Dcm;
using PrivoTro.Models.Dem;
using PrivoTro.Models.EcuM;
using PrivoTro.Models.Nm;
using PrivoTro.Models.NvM;

namespace PrivoTro.Models.Common;

/// <summary>
/// Complete ECU stack configuration across all supported modules.
/// </summary>
public sealed class EcuStackConfiguration
{
    public required DcmConfig Dcm { get; init; }
    public required DemConfig Dem { get; init; }
    public required NvMConfig NvM { get; init; }
    public required EcuMConfig EcuM { get; init; }
    public required BswMConfig BswM { get; init; }
    public required NmConfig Nm { get; init; }

    public static EcuStackConfiguration CreateDefault() => new()
    {
        Dcm = BaselineConfigurations.GetDcmConfig(),
        Dem = BaselineConfigurations.GetDemConfig(),
        NvM = BaselineConfigurations.GetNvMConfig(),
        EcuM = BaselineConfigurations.GetEcuMConfig(),
        BswM = BaselineConfigurations.GetBswMConfig(),
        Nm = BaselineConfigurations.GetNmConfig()
    };

    /// <summary>
    /// Dcm and BswM are copied with CloneConfig and the other four with Clone. How deep each copy
    /// goes depends on those methods.
    /// </summary>
    public EcuStackConfiguration Clone() => new()
    {
        Dcm = Dcm.CloneConfig(),
        Dem = Dem.Clone(),
        NvM = NvM.Clone(),
        EcuM = EcuM.Clone(),
        BswM = BswM.CloneConfig(),
        Nm = Nm.Clone()
    };
}
