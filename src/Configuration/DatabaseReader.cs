/*
 * Moves text between files, byte arrays and strings through Latin-1, where each byte maps to the
 * char with the same code, and splits text into lines.
 */
using System.Text;

namespace Configuration;

/// <summary>
/// Reads, writes and splits database text using the Latin-1 encoding.
/// </summary>
internal static class DatabaseReader
{
    public static string ReadAllText(string path) =>
        Latin1.GetString(File.ReadAllBytes(path));

    public static byte[] ToLatin1Bytes(string content) => Latin1.GetBytes(content);

    public static void WriteAllText(string path, string content) =>
        File.WriteAllBytes(path, Latin1.GetBytes(content));

    /// <summary>
    /// Lines are yielded lazily, so the text is read only as the caller enumerates. An empty string
    /// yields no lines.
    /// </summary>
    public static IEnumerable<string> SplitLines(string text)
    {
        using var reader = new StringReader(text);
        string? line;
        while ((line = reader.ReadLine()) != null)
            yield return line;
    }

    public static readonly Encoding Latin1 = Encoding.Latin1;
}
