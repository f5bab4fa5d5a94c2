/*
 * Turns user text into unsigned numbers, either one value or a separated list. Failure is reported
 * through a bool or an error message instead of an exception.
 */
using System.Globalization;

namespace PrivoTro.Models.Common;

public static class HexParse
{
    public static bool TryParseHex(string? text, out uint value)
    {
        value = 0;
        text = (text ?? string.Empty).Trim();
        if (text.Length == 0)
            return false;

        try
        {
            // Only a "0x" or "0X" prefix selects base 16, so "0x1F" gives 31. "10" without the
            // prefix goes to the decimal branch and gives ten.
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                value = Convert.ToUInt32(text[2..], 16);
                return true;
            }

            return uint.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }
        catch
        {
            // Convert.ToUInt32 throws on non-hex digits or values above uint.MaxValue; this catch
            // turns those into false.
            return false;
        }
    }

    public static IReadOnlyList<uint> ParseHexList(string? text, out string? error)
    {
        error = null;
        var result = new List<uint>();
        // Blank or null input returns an empty list with error still null. Callers must check
        // error, not the count, to tell bad input from no input.
        if (string.IsNullOrWhiteSpace(text))
            return result;

        // Splits on spaces, commas and tabs and drops empty pieces, so "0x01, 02" yields 1 and 2.
        foreach (var part in text.Split(new[] { ' ', ',', '\t' }).Select(item => item.Trim()).Where(item => item.Length > 0).ToArray())
        {
            if (!TryParseHex(part, out var value))
            {
                // The first bad token stops parsing, so the caller gets an empty list and this
                // message, never a partial result.
                error = "Invalid hex byte: " + part + ". Use values like 0x01 or 01.";
                return Array.Empty<uint>();
            }

            result.Add(value);
        }

        return result;
    }
}
