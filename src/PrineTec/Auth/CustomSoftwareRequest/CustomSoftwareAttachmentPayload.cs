namespace PrineTec.Auth.CustomSoftwareRequest;

/// <summary>
/// One attached file of a custom software request, sent with its content as Base64 text.
/// </summary>
public sealed class CustomSoftwareAttachmentPayload
{
    public string FileName { get; init; } = string.Empty;

    public string ContentType { get; init; } = string.Empty;

    public string ContentBase64 { get; init; } = string.Empty;
}
