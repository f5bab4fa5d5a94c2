using PrivoTro.Models.Bootloader;

namespace PrivoTro.Models.IntegratedSample;

/// <summary>
/// One step — one target — of packaging a bootloader for the integrated sample: the target's
/// bootloader rule set, the bootloader ECU's static-code root and the platform McuDrivers root.
/// </summary>
public sealed class IntegratedSampleConfig
{
    /// <summary>The bootloader rule set for this step's target.</summary>
    public required BootloaderConfig Bootloader { get; init; }

    /// <summary>The bootloader ECU's static-code root.</summary>
    public required string StaticEcuRoot { get; init; }

    /// <summary>The platform McuDrivers root.</summary>
    public required string McuDriversRoot { get; init; }

    /// <summary>The target this step packages.</summary>
    public BootloaderTarget Target => Bootloader.Target;

    /// <summary>The target's build profile.</summary>
    public BootloaderTargetProfile Profile => Bootloader.Profile;

    /// <summary>The McuDriver folder name — the target's name.</summary>
    public string McuFolderName => Target.ToString();

    /// <summary>
    /// The target's McuDriver directory under <see cref="McuDriversRoot"/>, or <c>null</c> when
    /// that directory does not exist.
    /// </summary>
    public string? McuDriverDir
    {
        get
        {
            // This checks the file system on every read, so the result can change between reads.
            string path = Path.Combine(McuDriversRoot, McuFolderName);
            return Directory.Exists(path) ? path : null;
        }
    }

    /// <summary>Creates the configuration for one target.</summary>
    public static IntegratedSampleConfig Create(BootloaderTarget target, string staticEcuRoot, string mcuDriversRoot) => new()
    {
        Bootloader = BootloaderConfig.CreateForTarget(target),
        StaticEcuRoot = staticEcuRoot,
        McuDriversRoot = mcuDriversRoot,
    };
}
