using App.Localization;
using Configuration;
using PrivoTro.Models;

namespace Generation
{
    /// <summary>
    /// Ensures generated source files carry the file header built by
    /// <see cref="FileHeaderBuilder"/>. A file without the header gets it
    /// prepended, and the file on disk is rewritten when it exists. Files that
    /// already start with the header are returned untouched.
    /// </summary>
    internal sealed class FileHeaderInjector : IFileHeaderInjector
    {
        private const string FileTag = " * @file    ";

        /// <summary>
        /// Returns a new list in the same order as the input. Files that already have the header
        /// are returned as the same instances.
        /// </summary>
        public IReadOnlyList<GeneratedCodeFile> InjectHeaders(IReadOnlyList<GeneratedCodeFile> generatedFiles)
        {
            ArgumentNullException.ThrowIfNull(generatedFiles);

            List<GeneratedCodeFile> updated = new(generatedFiles.Count);
            foreach (GeneratedCodeFile generatedFile in generatedFiles)
            {
                updated.Add(AddHeaderIfMissing(generatedFile));
            }

            return updated;
        }

        private static GeneratedCodeFile AddHeaderIfMissing(GeneratedCodeFile generatedFile)
        {
            if (HasFileHeader(generatedFile.Content))
            {
                return generatedFile;
            }

            string attributedContent = FileHeaderBuilder.BuildHeader(generatedFile.FileName, FileHeaderBuilder.GetCommentStyle(generatedFile.FileName)) + generatedFile.Content;
            // Files with no path, or with no file on disk, are updated in memory only.
            if (!string.IsNullOrWhiteSpace(generatedFile.FullPath) && File.Exists(generatedFile.FullPath))
            {
                File.WriteAllText(generatedFile.FullPath, attributedContent, new System.Text.UTF8Encoding(false));
            }

            return new GeneratedCodeFile
            {
                FileName = generatedFile.FileName,
                RelativePath = generatedFile.RelativePath,
                FullPath = generatedFile.FullPath,
                Content = attributedContent,
                Category = generatedFile.Category
            };
        }

        private static bool HasFileHeader(string content)
        {
            // Only the first 400 characters are searched, so a header placed further down is not
            // detected and a second header would be added.
            string probe = content.Length > 400 ? content[..400] : content;
            return probe.Contains(StringTable.CopyrightText(), StringComparison.Ordinal)
                && probe.Contains(FileTag, StringComparison.Ordinal);
        }
    }
}
