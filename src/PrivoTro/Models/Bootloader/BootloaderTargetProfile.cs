/*
 * Holds a fixed table of hardware facts for each bootloader target and returns the matching entry
 * by target. The table is built once in a static dictionary, and Get returns the same shared
 * record on every call for a given target. Init-only properties keep those shared entries from
 * being changed after construction. Every property is required, so a table row that leaves one out
 * does not compile. A target with no row, such as an enum value cast from an integer outside the
 * five listed, makes Get throw.
 */
namespace PrivoTro.Models.Bootloader;

/// <summary>
/// The fixed hardware facts of one bootloader target: flash and RAM layout, flash block sizes, core,
/// clock and CAN peripheral. Sizes and addresses are in bytes.
/// </summary>
public sealed record BootloaderTargetProfile
{
    public required BootloaderTargetFamily Family { get; init; }
    public required string DisplayName { get; init; }
    public required string Vendor { get; init; }
    public required string Core { get; init; }
    public required string FamilyMacro { get; init; }
    public required string CpuArchFlags { get; init; }
    public required string CanPeripheral { get; init; }
    /// <summary>
    /// False only in the AT32UC3C0512C row, whose CANIF peripheral is listed without CAN FD.
    /// </summary>
    public required bool SupportsCanFd { get; init; }
    public required uint CoreClockHz { get; init; }
    public required uint FlashBaseAddress { get; init; }
    public required uint FlashTotalSize { get; init; }
    /// <summary>
    /// Flash is erased in units of this size: for the S32K144, 0x8_0000 bytes of flash in
    /// 0x1000-byte blocks gives 128 erase blocks.
    /// </summary>
    public required uint EraseBlockSize { get; init; }
    /// <summary>
    /// On the AT32UC3C0512C this equals the 0x200-byte erase block, while the other rows use 8 or
    /// 32 bytes.
    /// </summary>
    public required uint WriteBlockSize { get; init; }
    /// <summary>
    /// Bytes reserved for the bootloader when no other size is chosen: the STM32H743's 0x2_0000 is
    /// exactly one erase block, and the S32K144's 0x1_0000 spans 16 blocks of 0x1000.
    /// </summary>
    public required uint DefaultBootloaderSize { get; init; }
    public required uint RamBaseAddress { get; init; }
    public required uint RamSize { get; init; }
    public required uint StackSize { get; init; }

    /// <summary>
    /// One row per BootloaderTarget value, so a target added to the enum also needs a row here, or
    /// Get throws for it.
    /// </summary>
    private static readonly Dictionary<BootloaderTarget, BootloaderTargetProfile> Profiles = new()
    {
        [BootloaderTarget.S32K144] = new()
        {
            Family = BootloaderTargetFamily.S32K1, DisplayName = "S32K144", Vendor = "NXP", Core = "Cortex-M4F",
            FamilyMacro = "S32K1XX", CpuArchFlags = "-mcpu=cortex-m4 -mthumb -mfpu=fpv4-sp-d16 -mfloat-abi=hard",
            CanPeripheral = "FlexCAN", SupportsCanFd = true, CoreClockHz = 80_000_000,
            FlashBaseAddress = 0x0000_0000, FlashTotalSize = 0x8_0000, EraseBlockSize = 0x1000, WriteBlockSize = 8,
            DefaultBootloaderSize = 0x1_0000, RamBaseAddress = 0x1FFF_8000, RamSize = 0xF000, StackSize = 0x1000,
        },
        [BootloaderTarget.S32K344] = new()
        {
            Family = BootloaderTargetFamily.S32K3, DisplayName = "S32K344", Vendor = "NXP", Core = "Cortex-M7",
            FamilyMacro = "S32K3XX", CpuArchFlags = "-mcpu=cortex-m7 -mthumb -mfpu=fpv5-sp-d16 -mfloat-abi=hard",
            CanPeripheral = "FlexCAN", SupportsCanFd = true, CoreClockHz = 160_000_000,
            FlashBaseAddress = 0x0040_0000, FlashTotalSize = 0x40_0000, EraseBlockSize = 0x2000, WriteBlockSize = 8,
            DefaultBootloaderSize = 0x4_0000, RamBaseAddress = 0x2040_0000, RamSize = 0x4_0000, StackSize = 0x2000,
        },
        [BootloaderTarget.MPC5748G] = new()
        {
            Family = BootloaderTargetFamily.MPC57, DisplayName = "MPC5748G", Vendor = "NXP", Core = "e200z4",
            FamilyMacro = "MPC57XX", CpuArchFlags = "-mcpu=e200z4 -mvle",
            CanPeripheral = "FlexCAN", SupportsCanFd = true, CoreClockHz = 160_000_000,
            FlashBaseAddress = 0x00F8_C000, FlashTotalSize = 0x5F_4000, EraseBlockSize = 0x4000, WriteBlockSize = 8,
            DefaultBootloaderSize = 0x7_4000, RamBaseAddress = 0x4000_0000, RamSize = 0xC_0000, StackSize = 0x2000,
        },
        [BootloaderTarget.STM32H743] = new()
        {
            Family = BootloaderTargetFamily.STM32H7, DisplayName = "STM32H743", Vendor = "STMicroelectronics", Core = "Cortex-M7",
            FamilyMacro = "STM32H7XX", CpuArchFlags = "-mcpu=cortex-m7 -mthumb -mfpu=fpv5-d16 -mfloat-abi=hard",
            CanPeripheral = "FDCAN", SupportsCanFd = true, CoreClockHz = 480_000_000,
            FlashBaseAddress = 0x0800_0000, FlashTotalSize = 0x20_0000, EraseBlockSize = 0x2_0000, WriteBlockSize = 32,
            DefaultBootloaderSize = 0x2_0000, RamBaseAddress = 0x2400_0000, RamSize = 0x8_0000, StackSize = 0x2000,
        },
        [BootloaderTarget.AT32UC3C0512C] = new()
        {
            Family = BootloaderTargetFamily.AT32UC3, DisplayName = "AT32UC3C0512C", Vendor = "Microchip", Core = "AVR32 UC3",
            FamilyMacro = "AT32UC3XX", CpuArchFlags = "-mpart=uc3c0512c",
            CanPeripheral = "CANIF", SupportsCanFd = false, CoreClockHz = 66_000_000,
            FlashBaseAddress = 0x8000_0000, FlashTotalSize = 0x8_0000, EraseBlockSize = 0x200, WriteBlockSize = 0x200,
            DefaultBootloaderSize = 0x1_0000, RamBaseAddress = 0x0000_0000, RamSize = 0x1_0000, StackSize = 0x1000,
        },
    };

    /// <summary>
    /// Returns the shared record itself, and a with expression on it makes a changed copy while the
    /// table row stays as it is.
    /// </summary>
    public static BootloaderTargetProfile Get(BootloaderTarget target) =>
        Profiles.TryGetValue(target, out BootloaderTargetProfile? profile)
            ? profile
            : throw new ArgumentOutOfRangeException(nameof(target), target, null);
}
