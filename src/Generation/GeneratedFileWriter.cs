/*
 * Copies generated file contents into a destination folder, recreating each file's relative path
 * under it and logging every path written. With no files or no folder, it logs a message and
 * returns a failed result. Otherwise it returns the trimmed folder as the destination.
 */
using App.Dialogs;
using Configuration;
using PrivoTro.Models;

namespace Generation
{
    internal sealed class GeneratedFileWriter : IExporter
    {
        public WriteResult WriteAll(
            IReadOnlyList<GeneratedCodeFile> generatedFiles,
            string destinationFolder,
            IGenerationLog log)
        {
            ArgumentNullException.ThrowIfNull(generatedFiles);
            ArgumentNullException.ThrowIfNull(log);

            // This test runs before the folder test, so an empty list fails without creating any
            // directory.
            if (generatedFiles.Count == 0)
            {
                log.Info("Copy to output folder requested but no generated files are available.");
                return new() { Success = false };
            }

            if (string.IsNullOrWhiteSpace(destinationFolder))
            {
                log.Info("Copy to output folder requested but no destination folder is set.");
                return new() { Success = false };
            }

            string normalizedDestination = destinationFolder.Trim();
            Directory.CreateDirectory(normalizedDestination);
            foreach (GeneratedCodeFile generatedFile in generatedFiles)
            {
                string destinationPath = PathUtilities.ResolvePathBelowRoot(normalizedDestination, generatedFile.RelativePath);
                string? destinationDirectory = Path.GetDirectoryName(destinationPath);
                if (!string.IsNullOrWhiteSpace(destinationDirectory))
                {
                    Directory.CreateDirectory(destinationDirectory);
                }

                // Existing files are overwritten. An IO exception partway through propagates and
                // leaves the files already written in place.
                File.WriteAllText(destinationPath, generatedFile.Content, new System.Text.UTF8Encoding(false));
                log.Info($"Output: {destinationPath}'.");
            }

            return new()
            {
                Success = true,
                DestinationFolder = normalizedDestination
            };
        }
    }
}
