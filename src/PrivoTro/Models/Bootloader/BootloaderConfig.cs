using System.ComponentModel;

namespace PrivoTro.Models.Bootloader;

/// <summary>Bootloader/ECU flashing configuration model.</summary>
public sealed class BootloaderConfig
{
    /// <summary>Target ECU/chip.</summary>
    public BootloaderTarget Target { get; set; }
    /// <summary>Bootloader version.</summary>
    public string BootloaderVersion { get; set; } = "V1.0.0";
    /// <summary>App start address; by default the application area right after each chip's Bootloader.</summary>
    public uint ApplicationStartAddress { get; set; }
    /// <summary>Writable App size (bytes).</summary>
    public uint ApplicationSize { get; set; }
    /// <summary>Size reserved for the Bootloader (bytes).</summary>
    public uint BootloaderSize { get; set; }
    /// <summary>Total timeout of the boot sequence (milliseconds).</summary>
    public uint BootTimeoutMs { get; set; } = 2000;
    /// <summary>CAN channel number.</summary>
    public int CanChannel { get; set; }
    /// <summary>CAN baud rate.</summary>
    public uint CanBaudrate { get; set; } = 500000;
    /// <summary>Physical addressing receive ID. Default 0x7E0 = 2016.</summary>
    public uint CanUdsRxId { get; set; } = 0x7E0;
    /// <summary>Physical addressing response ID. Default 0x7E8 = 2024.</summary>
    public uint CanUdsTxId { get; set; } = 0x7E8;
    /// <summary>Functional addressing receive ID. Default 0x7DF = 2015.</summary>
    public uint CanUdsFunctionalId { get; set; } = 0x7DF;
    /// <summary>Whether the CAN ID is a 29-bit extended frame ID.</summary>
    public bool CanIdExtended { get; set; }
    /// <summary>Whether CAN FD is enabled.</summary>
    public bool CanFdEnabled { get; set; }
    /// <summary>CAN FD data-phase baud rate.</summary>
    public uint CanFdDataBaudrate { get; set; } = 2000000;
    /// <summary>Security access level.</summary>
    public byte SecurityLevel { get; set; } = 1;
    /// <summary>Maximum number of security access attempts.</summary>
    public byte SecurityMaxAttempts { get; set; } = 3;
    /// <summary>Security access lockout time (milliseconds).</summary>
    public uint SecurityLockoutMs { get; set; } = 10000;
    /// <summary>Flash erase block size (bytes).</summary>
    public uint FlashEraseBlockSize { get; set; }
    /// <summary>Flash write block size (bytes).</summary>
    public uint FlashWriteBlockSize { get; set; }
    /// <summary>Maximum length of a single transfer (bytes).</summary>
    public uint MaxTransferBlockLength { get; set; } = 1024;
    /// <summary>App checksum type.</summary>
    public BootloaderChecksumType ChecksumType { get; set; } = BootloaderChecksumType.Crc32;
    /// <summary>App checksum value.</summary>
    public uint ApplicationChecksum { get; set; }
    /// <summary>Whether the App is verified before it is started.</summary>
    public bool ApplicationValidationEnabled { get; set; } = true;
    /// <summary>ISO-TP flow control BlockSize.</summary>
    public byte IsoTpBlockSize { get; set; }
    /// <summary>ISO-TP flow control STmin.</summary>
    public byte IsoTpStMin { get; set; }
    /// <summary>Default S3 session timeout (milliseconds).</summary>
    public uint S3TimeoutMs { get; set; } = 5000;
    /// <summary>Whether the watchdog is enabled.</summary>
    public bool WatchdogEnabled { get; set; }
    /// <summary>Whether rollback is enabled.</summary>
    public bool RollbackEnabled { get; set; }

    /// <summary>Default session P2Server maximum time (milliseconds).</summary>
    public ushort P2ServerMaxMs { get; set; } = 50;
    /// <summary>Extended session P2* maximum time (milliseconds).</summary>
    public ushort P2StarServerMaxMs { get; set; } = 5000;
    /// <summary>Security access key XOR mask (1 byte).</summary>
    public byte SecurityKeyXorMask { get; set; } = 0x5A;
    /// <summary>Security access key additive constant (1 byte).</summary>
    public byte SecurityKeyAddConstant { get; set; } = 0x3C;

    /// <summary>Erase routine ID.</summary>
    public ushort EraseRoutineId { get; set; } = 0xFF00;
    /// <summary>Verify routine ID.</summary>
    public ushort VerifyRoutineId { get; set; } = 0x0202;
    /// <summary>Check-dependency routine ID.</summary>
    public ushort CheckDependencyRoutineId { get; set; } = 0xFF01;
    /// <summary>Fingerprint DID.</summary>
    public ushort FingerprintDid { get; set; } = 0xF15A;
    /// <summary>Fingerprint length (bytes).</summary>
    public byte FingerprintLength { get; set; } = 16;

    /// <summary>List of readable DIDs.</summary>
    public BindingList<BootloaderDataIdentifier> ReadDataIdentifiers { get; } = new BindingList<BootloaderDataIdentifier>();
    /// <summary>List of custom routines.</summary>
    public BindingList<BootloaderRoutine> CustomRoutines { get; } = new BindingList<BootloaderRoutine>();

    /// <summary>
    /// Computed on each access from Target, so changing Target swaps the profile without touching
    /// the stored sizes and addresses.
    /// </summary>
    public BootloaderTargetProfile Profile => BootloaderTargetProfile.Get(Target);

    /// <summary>
    /// The layout comes from the chip profile. The App starts right after the Bootloader. With a
    /// flash base 0x0000, a total of 0x80000 and a Bootloader size of 0x10000, the App starts at
    /// 0x10000 and gets 0x70000 bytes.
    /// </summary>
    public static BootloaderConfig CreateForTarget(BootloaderTarget target)
    {
        var profile = BootloaderTargetProfile.Get(target);
        var bootloaderSize = profile.DefaultBootloaderSize;
        return new BootloaderConfig
        {
            Target = target,
            BootloaderSize = bootloaderSize,
            ApplicationStartAddress = profile.FlashBaseAddress + bootloaderSize,
            ApplicationSize = profile.FlashTotalSize > bootloaderSize ? profile.FlashTotalSize - bootloaderSize : 0,
            FlashEraseBlockSize = profile.EraseBlockSize,
            FlashWriteBlockSize = profile.WriteBlockSize,
            CanFdEnabled = profile.SupportsCanFd,
        };
    }

    /// <summary>
    /// Each setting must be listed here by hand. A property added to the class but not to this list
    /// silently drops back to its default in the copy.
    /// </summary>
    public BootloaderConfig Clone()
    {
        var clone = new BootloaderConfig
        {
            Target = Target,
            BootloaderVersion = BootloaderVersion,
            ApplicationStartAddress = ApplicationStartAddress,
            ApplicationSize = ApplicationSize,
            BootloaderSize = BootloaderSize,
            BootTimeoutMs = BootTimeoutMs,
            CanChannel = CanChannel,
            CanBaudrate = CanBaudrate,
            CanUdsRxId = CanUdsRxId,
            CanUdsTxId = CanUdsTxId,
            CanUdsFunctionalId = CanUdsFunctionalId,
            CanIdExtended = CanIdExtended,
            CanFdEnabled = CanFdEnabled,
            CanFdDataBaudrate = CanFdDataBaudrate,
            SecurityLevel = SecurityLevel,
            SecurityMaxAttempts = SecurityMaxAttempts,
            SecurityLockoutMs = SecurityLockoutMs,
            FlashEraseBlockSize = FlashEraseBlockSize,
            FlashWriteBlockSize = FlashWriteBlockSize,
            MaxTransferBlockLength = MaxTransferBlockLength,
            ChecksumType = ChecksumType,
            ApplicationChecksum = ApplicationChecksum,
            ApplicationValidationEnabled = ApplicationValidationEnabled,
            IsoTpBlockSize = IsoTpBlockSize,
            IsoTpStMin = IsoTpStMin,
            S3TimeoutMs = S3TimeoutMs,
            WatchdogEnabled = WatchdogEnabled,
            P2ServerMaxMs = P2ServerMaxMs,
            P2StarServerMaxMs = P2StarServerMaxMs,
            SecurityKeyXorMask = SecurityKeyXorMask,
            SecurityKeyAddConstant = SecurityKeyAddConstant,
            EraseRoutineId = EraseRoutineId,
            VerifyRoutineId = VerifyRoutineId,
            CheckDependencyRoutineId = CheckDependencyRoutineId,
            FingerprintDid = FingerprintDid,
            FingerprintLength = FingerprintLength,
            RollbackEnabled = RollbackEnabled
        };
        // The lists are get-only, so they are filled after construction, and each entry is cloned
        // so that editing the copy leaves the source entries unchanged.
        foreach (var did in ReadDataIdentifiers)
            clone.ReadDataIdentifiers.Add(did.Clone());
        foreach (var routine in CustomRoutines)
            clone.CustomRoutines.Add(routine.Clone());
        return clone;
    }

    /// <summary>
    /// A new validator runs on each call, so the result reflects the current state and is not
    /// cached.
    /// </summary>
    public BootloaderConfigValidation Validate() => new BootloaderConfigValidator().Validate(this);
}
