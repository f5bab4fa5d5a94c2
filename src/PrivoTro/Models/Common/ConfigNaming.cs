/*
 * Checks whether a string can serve as a symbolic identifier, and derives an upper-case identifier
 * from free text by appending a suffix, turning every non-alphanumeric character into an
 * underscore and guarding against a leading digit.
 */
using System.Text;

namespace PrivoTro.Models.Common;

/// <summary>
/// Shared rules for symbolic identifier names.
/// </summary>
public static class ConfigNaming
{
    public static bool IsValidIdentifier(string? value)
    {
        if (string.IsNullOrEmpty(value))
            return false;
        // char.IsLetter accepts any Unicode letter, not only ASCII.
        if (!char.IsLetter(value[0]) && value[0] != '_')
            return false;
        foreach (var c in value)
        {
            if (!char.IsLetterOrDigit(c) && c != '_')
                return false;
        }

        return true;
    }

    public static string ToIdentifierName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return "UNNAMED";

        // For example, " my signal " becomes "my signal_MACRO" and then "MY_SIGNAL_MACRO". "-x"
        // becomes "_X_MACRO", and the trim leaves "X_MACRO".
        var prefixed = $"{name.Trim()}_MACRO";
        var sb = new StringBuilder(prefixed.Length);
        foreach (var c in prefixed)
            sb.Append(char.IsLetterOrDigit(c) ? char.ToUpperInvariant(c) : '_');

        var result = sb.ToString().Trim('_');
        if (result.Length == 0)
            return "UNNAMED_MACRO";
        // "2nd" would give "2ND_MACRO", so the prefix makes it "V_2ND_MACRO".
        if (char.IsDigit(result[0]))
            result = "V_" + result;
        return result;
    }
}
