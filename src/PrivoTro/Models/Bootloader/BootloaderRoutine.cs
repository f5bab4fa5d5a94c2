namespace PrivoTro.Models.Bootloader;

/// <summary>Bootloader custom RoutineControl routine definition.</summary>
public sealed class BootloaderRoutine
{
    /// <summary>2-byte Routine ID (UDS Service 0x31 RoutineControl).</summary>
    public ushort RoutineId { get; set; } = 0x0300;
    /// <summary>Routine name.</summary>
    public string Name { get; set; } = string.Empty;
    /// <summary>Request data length (bytes).</summary>
    public byte RequestDataLength { get; set; }
    /// <summary>Response data length (bytes).</summary>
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
