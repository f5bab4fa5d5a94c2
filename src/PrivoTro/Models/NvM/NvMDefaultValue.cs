using PrivoTro.Models.Common;

namespace PrivoTro.Models.NvM;

/// <summary>Reads a block's default value, a list of byte values such as "0x01 0x02" or "1, 2".</summary>
public static class NvMDefaultValue
{
    /// <summary>
    /// Returns the bytes of the default value; on a bad entry or a value above 0xFF the list is
    /// empty and error is set. Blank text gives an empty list and no error.
    /// </summary>
    public static IReadOnlyList<byte> NormalizeForHeader(string? text, out string? error)
    {
        IReadOnlyList<uint> values = HexParse.ParseHexList(text, out error);
        if (error is not null)
        {
            return Array.Empty<byte>();
        }

        uint tooLarge = values.FirstOrDefault(v => v > 0xFF);
        if (tooLarge != 0)
        {
            error = $"Default value 0x{tooLarge:X} does not fit in one byte.";
            return Array.Empty<byte>();
        }

        return values.Select(v => (byte)v).ToArray();
    }

    /// <summary>The default value cut or padded with zero bytes to exactly length bytes.</summary>
    public static byte[] ExpandToLength(string? text, int length)
    {
        byte[] bytes = new byte[Math.Max(0, length)];
        IReadOnlyList<byte> values = NormalizeForHeader(text, out _);
        for (int i = 0; i < bytes.Length && i < values.Count; i++)
        {
            bytes[i] = values[i];
        }
        return bytes;
    }
}
