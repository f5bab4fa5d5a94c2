/*
 * Turns an attachment file name into a MIME type by looking up its extension in a fixed table, and
 * falls back to a generic binary type when the extension is not listed.
 */
namespace PrineTec.Auth.CustomSoftwareRequest;

/// <summary>
/// Maps attachment file extensions to MIME types.
/// </summary>
public static class CustomSoftwareAttachmentMimeTypes
{
    /// <summary>
    /// Keys include the leading dot, as Path.GetExtension returns it, and compare
    /// case-insensitively, so ".PDF" and ".pdf" hit the same entry.
    /// </summary>
    private static readonly Dictionary<string, string> ByExtension = new(StringComparer.OrdinalIgnoreCase)
    {
        [".jpg"] = "image/jpeg",
        [".jpeg"] = "image/jpeg",
        [".png"] = "image/png",
        [".gif"] = "image/gif",
        [".webp"] = "image/webp",
        [".mp4"] = "video/mp4",
        [".webm"] = "video/webm",
        [".pdf"] = "application/pdf",
        [".doc"] = "application/msword",
        [".docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
        [".xls"] = "application/vnd.ms-excel",
        [".xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
        [".numbers"] = "application/vnd.apple.numbers",
        [".csv"] = "text/csv",
        [".txt"] = "text/plain",
        [".sldprt"] = "application/vnd.dassault.solidworks.part",
        [".sldasm"] = "application/vnd.dassault.solidworks.assembly",
        [".slddrw"] = "application/vnd.dassault.solidworks.drawing",
        [".x_t"] = "model/x_t",
        [".x_b"] = "model/x_b",
        [".step"] = "application/step",
        [".stp"] = "application/step",
    };

    /// <summary>Returns the MIME type for the file name's extension, or a generic binary type if unknown.</summary>
    public static string GetContentTypeForFileName(string fileName)
    {
        // Only the last extension counts: "model.tar.gz" yields ".gz", which is not listed, so it
        // gets application/octet-stream, and a name without an extension also finds no entry.
        var ext = Path.GetExtension(fileName);
        return ByExtension.TryGetValue(ext, out var mime)
            ? mime
            : "application/octet-stream";
    }
}
