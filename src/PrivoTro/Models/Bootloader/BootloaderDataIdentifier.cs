namespace PrivoTro.Models.Bootloader;

/// <summary>Bootloader UDS DID 读取定义。</summary>
public sealed class BootloaderDataIdentifier
{
    /// <summary>2 字节标识符。</summary>
    public ushort Did { get; set; } = 0xF190;
    /// <summary>DID 名称。</summary>
    public string Name { get; set; } = string.Empty;
    /// <summary>响应数据长度（字节）。</summary>
    public byte Length { get; set; } = 1;
    /// <summary>数据源类型。</summary>
    public BootloaderDidSource Source { get; set; }
    /// <summary>常量值。</summary>
    public uint ConstantValue { get; set; }

    /// <summary>
    /// Every member is a value type or an immutable string, so this copy shares no state with the
    /// source.
    /// </summary>
    public BootloaderDataIdentifier Clone() => new()
    {
        Did = Did,
        Name = Name,
        Length = Length,
        Source = Source,
        ConstantValue = ConstantValue
    };
}
