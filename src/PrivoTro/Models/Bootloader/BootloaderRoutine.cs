namespace PrivoTro.Models.Bootloader;

/// <summary>Bootloader 自定义 RoutineControl 例程定义。</summary>
public sealed class BootloaderRoutine
{
    /// <summary>2 字节 Routine ID（UDS Service 0x31 RoutineControl）。</summary>
    public ushort RoutineId { get; set; } = 0x0300;
    /// <summary>例程名称。</summary>
    public string Name { get; set; } = string.Empty;
    /// <summary>请求数据长度（字节）。</summary>
    public byte RequestDataLength { get; set; }
    /// <summary>响应数据长度（字节）。</summary>
    public byte ResponseDataLength { get; set; }

    /// <summary>
    /// All members are value types or strings, so the copy is fully independent of the original.
    /// </summary>
    public BootloaderRoutine Clone() => new()
    {
        RoutineId = RoutineId,
        Name = Name,
        RequestDataLength = RequestDataLength,
        ResponseDataLength = ResponseDataLength
    };
}
