/*
 * Checks custom software request attachments against a count limit and a per-file size limit.
 * TryValidateAttachments runs the count check first, then calls TryValidateAttachmentFields on
 * each entry in order and returns the first error it meets.
 */
namespace PrineTec.Auth.CustomSoftwareRequest;

public static class CustomSoftwareAttachmentValidator
{
    public const string SizeLimitErrorMessage = "Each attachment must be 10 MB or smaller.";

    public static bool TryValidateAttachmentSizeBytes(long sizeBytes, out string error)
    {
        // The test is strictly greater, so a size exactly equal to the maximum is accepted.
        if (sizeBytes > CustomSoftwareRequestLimits.MaxAttachmentSizeBytes)
        {
            error = CustomSoftwareAttachmentValidator.SizeLimitErrorMessage;
            return false;
        }

        error = string.Empty;
        return true;
    }

    public static bool TryValidateAttachmentFields(CustomSoftwareAttachmentPayload attachment, out string error)
    {
        if (string.IsNullOrWhiteSpace(attachment.ContentBase64))
        {
            error = CustomSoftwareAttachmentValidator.SizeLimitErrorMessage;
            return false;
        }

        try
        {
            // The whole payload is decoded to get the real byte count, and
            // Convert.FromBase64String throws FormatException for text that is not valid base64.
            var decoded = Convert.FromBase64String(attachment.ContentBase64);
            if (decoded.Length > CustomSoftwareRequestLimits.MaxAttachmentSizeBytes)
            {
                error = CustomSoftwareAttachmentValidator.SizeLimitErrorMessage;
                return false;
            }
        }
        catch (FormatException)
        {
            error = $"Invalid encoding for '{attachment.FileName}'.";
            return false;
        }

        error = string.Empty;
        return true;
    }

    public static bool TryValidateAttachments(
        IReadOnlyList<CustomSoftwareAttachmentPayload> attachments,
        out string error)
    {
        // An empty list passes this check and the loop below, so having no attachments is valid.
        if (attachments.Count > CustomSoftwareRequestLimits.MaxAttachmentCount)
        {
            error = $"You can attach at most {CustomSoftwareRequestLimits.MaxAttachmentCount} files.";
            return false;
        }

        foreach (var attachment in attachments)
        {
            // Stops at the first failing attachment, so later attachments are not checked and the
            // error comes from that one.
            if (!TryValidateAttachmentFields(attachment, out error))
                return false;
        }

        error = string.Empty;
        return true;
    }
}
