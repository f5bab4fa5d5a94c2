/*
 * Validates the feedback form's text fields. Each method trims its input, then returns false with
 * a localized AuthText message for the first rule broken, or true with an empty error. Length
 * limits apply to the trimmed text.
 */
using System.Net.Mail;

namespace PrineTec.Auth.Feedback;

internal static class FeedbackFormValidator
{
    /// <summary>
    /// Empty or whitespace-only input fails, and so does anything over 120 characters after
    /// trimming or anything that is not an e-mail address.
    /// </summary>
    public static bool TryValidateSenderEmail(string raw, out string error)
    {
        raw = raw.Trim();
        if (string.IsNullOrWhiteSpace(raw))
        {
            error = AuthText.Get(AuthTextKeys.FeedbackValidationSenderEmailRequired);
            return false;
        }

        if (raw.Length > 120)
        {
            error = AuthText.Get(AuthTextKeys.FeedbackValidationSenderEmailTooLong);
            return false;
        }

        try
        {
            // The MailAddress parser alone decides validity, so any form it accepts passes,
            // including a display name with the address in angle brackets.
            _ = new MailAddress(raw);
        }
        catch (FormatException)
        {
            error = AuthText.Get(AuthTextKeys.FeedbackValidationSenderEmailInvalid);
            return false;
        }

        error = string.Empty;
        return true;
    }

    public static bool TryValidateSenderPhone(string raw, out string error)
    {
        raw = raw.Trim();
        if (string.IsNullOrWhiteSpace(raw))
        {
            error = AuthText.Get(AuthTextKeys.FeedbackValidationSenderPhoneRequired);
            return false;
        }

        // The phone number gets a required check and a length cap only, and its characters are not
        // checked.
        if (raw.Length > 254)
        {
            error = AuthText.Get(AuthTextKeys.FeedbackValidationSenderPhoneTooLong);
            return false;
        }

        error = string.Empty;
        return true;
    }

    public static bool TryValidateSenderName(string raw, out string error)
    {
        raw = raw.Trim();
        // The name is optional: empty or whitespace-only input trims to length 0 and passes.
        if (raw.Length > 120)
        {
            error = AuthText.Get(AuthTextKeys.FeedbackValidationSenderNameTooLong);
            return false;
        }

        error = string.Empty;
        return true;
    }

    public static bool TryValidateDetailedMessage(string raw, out string error, string fieldLabel = "Description")
    {
        raw = raw.Trim();
        if (string.IsNullOrWhiteSpace(raw))
        {
            // The label is joined directly to the localized text, so any space or separator has to
            // come from that text.
            error = fieldLabel + AuthText.Get(AuthTextKeys.FeedbackValidationFieldRequired);
            return false;
        }

        if (raw.Length > 8000)
        {
            error = fieldLabel + AuthText.Get(AuthTextKeys.FeedbackValidationFieldTooLong);
            return false;
        }

        error = string.Empty;
        return true;
    }

    public static bool TryValidateMaxLength(
        string raw,
        int maxLength,
        string fieldLabel,
        out string error)
    {
        raw = raw.Trim();
        // Empty input passes. With maxLength 200 and 201 trimmed characters, the message is the
        // label, the exceeds-max suffix, "200" and the characters suffix, in that order.
        if (raw.Length > maxLength)
        {
            error =
                $"{fieldLabel}{AuthText.Get(AuthTextKeys.FeedbackValidationExceedsMaxSuffix)}{maxLength}{AuthText.Get(AuthTextKeys.FeedbackValidationCharactersSuffix)}";
            return false;
        }

        error = string.Empty;
        return true;
    }

    public static bool TryValidateIssue(string? issue, out string error)
    {
        // The null-conditional trim lets a null selection reach the choose-issue error instead of
        // throwing.
        issue = issue?.Trim();
        if (string.IsNullOrWhiteSpace(issue))
        {
            error = AuthText.Get(AuthTextKeys.FeedbackValidationChooseIssue);
            return false;
        }

        // The selected text must match a catalog entry exactly, by ordinal, case-sensitive
        // comparison, so it has to be the same localized string the catalog holds.
        if (!FeedbackIssueCatalog.Issues.Contains(issue, StringComparer.Ordinal))
        {
            error = AuthText.Get(AuthTextKeys.FeedbackValidationInvalidIssue);
            return false;
        }

        error = string.Empty;
        return true;
    }
}
