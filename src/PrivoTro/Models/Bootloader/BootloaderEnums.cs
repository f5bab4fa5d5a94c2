namespace PrivoTro.Models.Bootloader;

/// <summary>The chips a bootloader can be built for; each has a row in <see cref="BootloaderTargetProfile"/>.</summary>
public enum BootloaderTarget
{
    S32K144,
    S32K344,
    MPC5748G,
    STM32H743,
    AT32UC3C0512C
}

public enum BootloaderTargetFamily
{
    S32K1,
    S32K3,
    MPC57,
    STM32H7,
    AT32UC3
}

public enum BootloaderChecksumType
{
    None,
    Crc16Ccitt,
    Crc32
}

/// <summary>Where a DID's response comes from: a static constant or a runtime callback.</summary>
public enum BootloaderDidSource
{
    Static,
    RuntimeCallback
}

public enum BootloaderValidationSeverity
{
    Hint,
    Warning,
    Error
}
