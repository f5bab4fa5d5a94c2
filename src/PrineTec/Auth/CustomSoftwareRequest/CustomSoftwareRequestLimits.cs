namespace PrineTec.Auth.CustomSoftwareRequest;

public static class CustomSoftwareRequestLimits
{
    /// <summary>
    /// Counts attachments per custom software request, not their combined size.
    /// </summary>
    public const int MaxAttachmentCount = 5;
    /// <summary>
    /// 10 * 1024 * 1024 is 10,485,760 bytes, a cap on each single attachment. A file of
    /// exactly this size is allowed.
    /// </summary>
    public const int MaxAttachmentSizeBytes = 10 * 1024 * 1024;
}
