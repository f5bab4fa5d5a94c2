/*
 * Loads generated source files under a folder, recursively, into GeneratedCodeFile records. The
 * records are sorted case-insensitively by full path, each file's content is read at once, and a
 * missing folder gives an empty list. RelativePath and Category are computed against relativeBase:
 * out/can/x.c under base out gives can/x.c and category can, and a file directly in the base has
 * an empty category.
 */
using App.Localization;
using Configuration;
using PrivoTro.Models;

namespace Generation
{
    internal sealed class GeneratedFileReader : IGeneratedFileReader
    {
        public IReadOnlyList<GeneratedCodeFile> ReadFiles(string generatedDirectory, string relativeBase)
        {
            if (!Directory.Exists(generatedDirectory))
            {
                return Array.Empty<GeneratedCodeFile>();
            }

            return Directory.EnumerateFiles(generatedDirectory, StringTable.AllFilesPattern(), SearchOption.AllDirectories)
                .Where(IsSourceFile)
                .OrderBy(path => path, StringComparer.OrdinalIgnoreCase)
                .Select(path => new GeneratedCodeFile
                {
                    FileName = Path.GetFileName(path),
                    RelativePath = Path.GetRelativePath(relativeBase, path),
                    FullPath = path,
                    Content = File.ReadAllText(path),
                    Category = Path.GetDirectoryName(Path.GetRelativePath(relativeBase, path)) ?? string.Empty
                })
                .ToList();
        }

        private static bool IsSourceFile(string path)
        {
            // These are the same three source extensions that GetCommentStyle checks last; any
            // other file is skipped.
            return path.EndsWith(StringTable.SourceExtension2(), StringComparison.OrdinalIgnoreCase)
                || path.EndsWith(StringTable.SourceExtension3(), StringComparison.OrdinalIgnoreCase)
                || path.EndsWith(StringTable.SourceExtension1(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
