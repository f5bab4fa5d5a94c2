using System.ComponentModel;

namespace PrivoTro.Models.Bootloader;

/// <summary>Bootloader/ECU 刷写配置模型。</summary>
public sealed class BootloaderConfig
{
    /// <summary>目标 ECU/芯片。</summary>
    public BootloaderTarget Target { get; set; }
    /// <summary>Bootloader 版本。</summary>
    public string BootloaderVersion { get; set; } = "V1.0.0";
    /// <summary>App 起始地址，默认对应各芯片 Bootloader 之后的应用区。</summary>
    public uint ApplicationStartAddress { get; set; }
    /// <summary>App 可写大小（字节）。</summary>
    public uint ApplicationSize { get; set; }
    /// <summary>Bootloader 保留大小（字节）。</summary>
    public uint BootloaderSize { get; set; }
    /// <summary>启动流程总超时（毫秒）。</summary>
    public uint BootTimeoutMs { get; set; } = 2000;
    /// <summary>CAN 通道号。</summary>
    public int CanChannel { get; set; }
    /// <summary>CAN 波特率。</summary>
    public uint CanBaudrate { get; set; } = 500000;
    /// <summary>物理寻址接收 ID。默认 0x7E0 = 2016。</summary>
    public uint CanUdsRxId { get; set; } = 0x7E0;
    /// <summary>物理寻址响应 ID。默认 0x7E8 = 2024。</summary>
    public uint CanUdsTxId { get; set; } = 0x7E8;
    /// <summary>功能寻址接收 ID。默认 0x7DF = 2015。</summary>
    public uint CanUdsFunctionalId { get; set; } = 0x7DF;
    /// <summary>CAN ID 是否 29 位扩展帧 ID。</summary>
    public bool CanIdExtended { get; set; }
    /// <summary>是否启用 CAN FD。</summary>
    public bool CanFdEnabled { get; set; }
    /// <summary>CAN FD 数据域波特率。</summary>
    public uint CanFdDataBaudrate { get; set; } = 2000000;
    /// <summary>安全访问等级。</summary>
    public byte SecurityLevel { get; set; } = 1;
    /// <summary>安全访问最大尝试次数。</summary>
    public byte SecurityMaxAttempts { get; set; } = 3;
    /// <summary>安全访问锁定时间（毫秒）。</summary>
    public uint SecurityLockoutMs { get; set; } = 10000;
    /// <summary>Flash 擦除块大小（字节）。</summary>
    public uint FlashEraseBlockSize { get; set; }
    /// <summary>Flash 写入块大小（字节）。</summary>
    public uint FlashWriteBlockSize { get; set; }
    /// <summary>单次传输最大长度（字节）。</summary>
    public uint MaxTransferBlockLength { get; set; } = 1024;
    /// <summary>App 校验类型。</summary>
    public BootloaderChecksumType ChecksumType { get; set; } = BootloaderChecksumType.Crc32;
    /// <summary>App 校验值。</summary>
    public uint ApplicationChecksum { get; set; }
    /// <summary>启动 App 前是否执行校验。</summary>
    public bool ApplicationValidationEnabled { get; set; } = true;
    /// <summary>ISO-TP 流控 BlockSize。</summary>
    public byte IsoTpBlockSize { get; set; }
    /// <summary>ISO-TP 流控 STmin。</summary>
    public byte IsoTpStMin { get; set; }
    /// <summary>默认 S3 会话超时（毫秒）。</summary>
    public uint S3TimeoutMs { get; set; } = 5000;
    /// <summary>是否启用看门狗。</summary>
    public bool WatchdogEnabled { get; set; }
    /// <summary>是否启用回滚。</summary>
    public bool RollbackEnabled { get; set; }

    /// <summary>默认会话 P2Server 最大时间（毫秒）。</summary>
    public ushort P2ServerMaxMs { get; set; } = 50;
    /// <summary>扩展会话 P2* 最大时间（毫秒）。</summary>
    public ushort P2StarServerMaxMs { get; set; } = 5000;
    /// <summary>安全访问密钥异或掩码（1 字节）。</summary>
    public byte SecurityKeyXorMask { get; set; } = 0x5A;
    /// <summary>安全访问密钥加法常量（1 字节）。</summary>
    public byte SecurityKeyAddConstant { get; set; } = 0x3C;

    /// <summary>擦除例程 ID。</summary>
    public ushort EraseRoutineId { get; set; } = 0xFF00;
    /// <summary>校验例程 ID。</summary>
    public ushort VerifyRoutineId { get; set; } = 0x0202;
    /// <summary>依赖检查例程 ID。</summary>
    public ushort CheckDependencyRoutineId { get; set; } = 0xFF01;
    /// <summary>指纹 DID。</summary>
    public ushort FingerprintDid { get; set; } = 0xF15A;
    /// <summary>指纹长度（字节）。</summary>
    public byte FingerprintLength { get; set; } = 16;

    /// <summary>可读取的 DID 列表。</summary>
    public BindingList<BootloaderDataIdentifier> ReadDataIdentifiers { get; } = new BindingList<BootloaderDataIdentifier>();
    /// <summary>自定义例程列表。</summary>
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
        var p = BootloaderTargetProfile.Get(target);
        var bootloaderSize = p.DefaultBootloaderSize;
        return new BootloaderConfig
        {
            Target = target,
            BootloaderSize = bootloaderSize,
            ApplicationStartAddress = p.FlashBaseAddress + bootloaderSize,
            ApplicationSize = p.FlashTotalSize > bootloaderSize ? p.FlashTotalSize - bootloaderSize : 0,
            FlashEraseBlockSize = p.EraseBlockSize,
            FlashWriteBlockSize = p.WriteBlockSize,
            CanFdEnabled = p.SupportsCanFd,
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
