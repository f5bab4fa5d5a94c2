using System.Net.Mail;

namespace PrineTec.Auth.Services;

/// <summary>
/// Field rules of the sign-in form. Name, e-mail and company are required and fit their boxes, the
/// e-mail is a plain address and the code is six digits. Values are trimmed first.
/// </summary>
public static class LoginFormValidator
{
    public static bool IsValidName(string text, out string message) => IsValidText(text, "Name", 100, out message);

    public static bool IsValidCompany(string text, out string message) => IsValidText(text, "Company", 150, out message);

    public static bool IsValidEmail(string text, out string message)
    {
        if (!IsValidText(text, "E-mail", 254, out message))
        {
            return false;
        }

        var email = text.Trim();
        try
        {
            // A display-name form such as "Jane <jane@example.com>" parses too, but is no plain address.
            if (new MailAddress(email).Address == email)
            {
                return true;
            }
        }
        catch (FormatException)
        {
        }

        message = "Enter a valid e-mail address.";
        return false;
    }

    public static bool IsValidCode(string text, out string message)
    {
        var code = text.Trim();
        message = code.Length == 6 && code.All(c => c is >= '0' and <= '9') ? string.Empty : "Enter the 6-digit code from the e-mail.";
        return message.Length == 0;
    }

    private static bool IsValidText(string text, string field, int maxLength, out string message)
    {
        var value = text.Trim();
        message = value.Length == 0 ? $"{field} is required."
            : value.Length > maxLength ? $"{field} may have at most {maxLength} characters."
            : string.Empty;
        return message.Length == 0;
    }
}
