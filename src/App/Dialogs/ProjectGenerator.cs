/*
 * Turns a per-target sample plan into files under projectRoot/<target name>. Generate gets a plan
 * from the asset planner, copies each planned folder while skipping excluded folder names, then
 * writes the planned text files as UTF-8 without a byte-order mark. Emit instead builds a
 * text-only plan from the template locator and writes just those files. GenerateAll and EmitAll
 * repeat this for every BootloaderTarget value and collect one result per target, carrying on past
 * targets whose plan fails. A null config throws; an empty root or failed plan returns an
 * unsuccessful result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Configuration;
using PrivoTro.Models;
using PrivoTro.Models.Bootloader;
using PrivoTro.Models.IntegratedSample;

namespace App.Dialogs
{
    /// <summary>
    /// Generates an integrated sample per target into the project folder: copies the planned asset
    /// folders and writes the planned text files.
    /// </summary>
    public sealed class ProjectGenerator
    {
        private readonly IntegratedSampleGenerator _assetPlanner = new();
        private readonly TemplateLocator _templateLocator = new();

        public IntegratedSampleGenerationResult Generate(IntegratedSampleConfig config, string projectRoot, string? templateRootOverride = null)
        {
            ArgumentNullException.ThrowIfNull(config);

            if (string.IsNullOrWhiteSpace(projectRoot))
            {
                // An empty or whitespace root returns a failed result with an empty output path
                // before any planning or disk access.
                return new IntegratedSampleGenerationResult(false, string.Empty, [], [], ["Project root folder is required."]);
            }

            var plan = _assetPlanner.Generate(config, templateRootOverride);
            // The target's enum name becomes the subfolder, so each target writes into its own
            // folder under the same root.
            var destRoot = Path.Combine(projectRoot, config.Target.ToString());

            if (!plan.Success)
            {
                // A failed plan copies and writes nothing; its warnings and errors are passed
                // through unchanged.
                return new IntegratedSampleGenerationResult(false, destRoot, [], plan.Warnings, plan.Errors);
            }

            foreach (var copy in plan.Copies)
            {
                // Plan paths use forward slashes and are converted to the platform separator
                // before combining.
                var destDir = Path.Combine(destRoot, copy.DestinationRelative.Replace('/', Path.DirectorySeparatorChar));
                CopyDirectoryFiltered(copy.SourceDir, destDir, copy.ExcludeDirNames);
            }

            // Copies run before text files, so a planned text file at the same relative path
            // overwrites the copied one.
            var writtenFiles = WriteFiles(plan.TextFiles, destRoot);

            // Only plan.Success decides the outcome, so a successful result can still carry plan
            // errors.
            return new IntegratedSampleGenerationResult(true, destRoot, writtenFiles, plan.Warnings, plan.Errors);
        }

        public IReadOnlyList<IntegratedSampleGenerationResult> GenerateAll(string integratedRootDir, string sharedRootDir, string projectRoot, string? templateRootOverride = null)
        {
            var results = new List<IntegratedSampleGenerationResult>();

            foreach (BootloaderTarget target in Enum.GetValues<BootloaderTarget>())
            {
                var config = IntegratedSampleConfig.Create(target, integratedRootDir, sharedRootDir);
                results.Add(Generate(config, projectRoot, templateRootOverride));
            }

            return results;
        }

        private static void CopyDirectoryFiltered(
            string sourceDir,
            string destDir,
            IReadOnlyList<string> excludeDirNames)
        {
            // A missing source folder is skipped silently and nothing is created for it.
            if (!Directory.Exists(sourceDir))
            {
                return;
            }

            Directory.CreateDirectory(destDir);

            // Folders are created first so empty ones are reproduced too; a folder is skipped when
            // any segment of its relative path matches an excluded name, which also drops
            // everything beneath it.
            foreach (var dir in Directory.EnumerateDirectories(sourceDir, "*", SearchOption.AllDirectories))
            {
                var relative = Path.GetRelativePath(sourceDir, dir);
                if (ShouldSkipByAnyPart(relative, excludeDirNames))
                {
                    continue;
                }

                Directory.CreateDirectory(Path.Combine(destDir, relative));
            }

            foreach (var file in Directory.EnumerateFiles(sourceDir, "*", SearchOption.AllDirectories))
            {
                var relative = Path.GetRelativePath(sourceDir, file);

                // Files are filtered by their folder path only, so an excluded name equal to a
                // file's own name does not skip it; a top-level file has an empty folder path and
                // is always copied.
                if (ShouldSkipByAnyPart(Path.GetDirectoryName(relative) ?? string.Empty, excludeDirNames))
                {
                    continue;
                }

                var destFile = Path.Combine(destDir, relative);
                var destFileDir = Path.GetDirectoryName(destFile);

                if (!string.IsNullOrWhiteSpace(destFileDir))
                {
                    Directory.CreateDirectory(destFileDir);
                }

                // Existing destination files are overwritten; destination files absent from the
                // source are left in place.
                File.Copy(file, destFile, overwrite: true);
            }
        }

        private static bool ShouldSkipByAnyPart(string relative, IReadOnlyList<string> excludeDirNames)
        {
            // Matching is per segment and case-insensitive: with exclusions ["bin"], "src\Bin\x"
            // is skipped but "binaries\x" is not.
            if (excludeDirNames.Count == 0 || string.IsNullOrEmpty(relative))
            {
                return false;
            }

            // Both separators are split so plan-style and platform-style paths behave alike.
            foreach (var part in relative.Split(['\\', '/'], StringSplitOptions.RemoveEmptyEntries))
            {
                if (excludeDirNames.Contains(part, StringComparer.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes only the generated text files for the target, without copying any asset folders.
        /// </summary>
        public IntegratedSampleGenerationResult Emit(IntegratedSampleConfig config, string projectRoot, string? templateRootOverride = null)
        {
            ArgumentNullException.ThrowIfNull(config);

            if (string.IsNullOrWhiteSpace(projectRoot))
            {
                return new IntegratedSampleGenerationResult(false, string.Empty, [], [], ["Project root folder is required."]);
            }

            // The text plan comes from the template locator, which yields files but no copy list.
            var plan = _templateLocator.BuildTextPlan(config, templateRootOverride);
            var destRoot = Path.Combine(projectRoot, config.Target.ToString());

            if (!plan.Success)
            {
                return new IntegratedSampleGenerationResult(false, destRoot, [], plan.Warnings, plan.Errors);
            }

            // Deliberately no copies: only the source text files are written below.
            var writtenFiles = WriteFiles(plan.Files, destRoot);

            return new IntegratedSampleGenerationResult(true, destRoot, writtenFiles, plan.Warnings, plan.Errors);
        }

        public IReadOnlyList<IntegratedSampleGenerationResult> EmitAll(string integratedRootDir, string sharedRootDir, string projectRoot, string? templateRootOverride = null)
        {
            var results = new List<IntegratedSampleGenerationResult>();

            foreach (BootloaderTarget target in Enum.GetValues<BootloaderTarget>())
            {
                var config = IntegratedSampleConfig.Create(target, integratedRootDir, sharedRootDir);
                results.Add(Emit(config, projectRoot, templateRootOverride));
            }

            return results;
        }

        private static List<GeneratedCodeFile> WriteFiles(IReadOnlyList<GeneratedCodeFile> files, string destRoot)
        {
            // This encoding makes File.WriteAllText emit no byte-order mark.
            var utf8NoBom = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
            var written = new List<GeneratedCodeFile>(files.Count);

            foreach (var file in files)
            {
                var fullPath = PathUtilities.CombineWithin(destRoot, file.RelativePath);
                var folder = Path.GetDirectoryName(fullPath);

                if (!string.IsNullOrWhiteSpace(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                // Any existing file at this path is overwritten.
                File.WriteAllText(fullPath, file.Content, utf8NoBom);

                // Each returned entry repeats the planned fields and adds FullPath, the resolved
                // location actually written.
                written.Add(new GeneratedCodeFile
                {
                    FileName = file.FileName,
                    RelativePath = file.RelativePath,
                    FullPath = fullPath,
                    Content = file.Content,
                    Category = file.Category
                });
            }

            return written;
        }
    }
}
