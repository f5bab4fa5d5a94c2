/*
 * Describes one produced file: its required relative and full paths, optional text content and a
 * binary flag.
 */
namespace PrivoTro.Models.Security;

public sealed class SecurityOutputFile
{
    public required string RelativePath { get; init; }
    public required string FullPath { get; init; }
    public string Content { get; init; } = string.Empty;
    public bool IsBinary { get; init; }
}
