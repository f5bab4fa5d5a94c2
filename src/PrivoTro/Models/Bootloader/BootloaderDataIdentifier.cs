namespace PrivoTro.Models.Bootloader;

/// <summary>Bootloader UDS DID read definition.</summary>
public sealed class BootloaderDataIdentifier
{
    /// <summary>2-byte identifier.</summary>
    public ushort Did { get; set; } = 0xF190;
    /// <summary>DID name.</summary>
    public string Name { get; set; } = string.Empty;
    /// <summary>Response data length (bytes).</summary>
    public byte Length { get; set; } = 1;
    /// <summary>Data source type.</summary>
    public BootloaderDidSource Source { get; set; }
    /// <summary>Constant value.</summary>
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
