/*
 * Checks the output of one code generation run and turns every failed check into a localized
 * message in a single ValidationReport. Validate returns early with one issue if the generator
 * reported failure. Otherwise it runs each check in a fixed sequence, and all checks append to one
 * shared issues list, so the order of Issues follows the order of the calls. Most checks pick
 * files by a case-insensitive name ending and then search their content for fixed StringTable text
 * using case-sensitive ordinal matching. The two traceability checks also return counts that feed
 * the report.
 */
using App.Localization;
using Configuration;
using PrivoTro.Models;

namespace App.Dialogs;

internal static class CodeValidator
{
    /// <summary>
    /// Result of Validate. Verified is true only when no check added an issue, and the counts come
    /// from the traceability checks.
    /// </summary>
    internal sealed class ValidationReport
    {
        /// <summary>
        /// Starts as an empty list, so Issues is empty rather than null when an object initializer
        /// does not set it.
        /// </summary>
        private readonly IReadOnlyList<string> issues = [];

        public bool Verified { get; init; }

        public IReadOnlyList<string> Issues
        {
            get => this.issues;
            init => this.issues = value;
        }

        /// <summary>
        /// Number of messages whose name and CAN id both appear in the generated text. It stays 0
        /// when generation failed.
        /// </summary>
        public int TraceableMessageCount { get; init; }

        /// <summary>
        /// Sum of the message gaps and the signal gaps, so it can be larger than the number of
        /// selected messages.
        /// </summary>
        public int TraceabilityGapCount { get; init; }
    }

    /// <summary>
    /// Runs all checks against one generation result. plan.FilteredDatabase is the source of the
    /// messages and signals that must be traceable.
    /// </summary>
    public static ValidationReport Validate(
        NetworkContext network,
        GenerationPlan plan,
        CodeGenerationResult generation)
    {
        // A failed generation yields a report with one generic issue and zero counts, without
        // looking at any files.
        if (!generation.Success)
        {
            return new ValidationReport
            {
                Verified = false,
                Issues = [StringTable.foo()]
            };
        }

        var issues = new List<string>();
        AddMissingFileIssues(generation.Files, issues);
        AddContentMarkerIssues(generation.Files, issues);
        AddDirectoryLayoutIssue(generation, issues);
        AddFileNameIssues(generation.Files, issues);
        VerifyMappingMarkers(generation.Files, issues);
        VerifySynchronizationMarkers(generation.Files, issues);
        VerifyStateRecoveryMarkers(generation.Files, issues);
        // The signal check contributes only its gap count to the report.
        var messageTraceability = VerifyMessageTraceability(plan.FilteredDatabase, generation.Files, issues);
        var signalTraceability = VerifySignalTraceability(plan.FilteredDatabase, generation.Files, issues);
        // Verified follows from the issues list alone, so a single missing signal name makes the
        // whole result unverified.
        return new ValidationReport
        {
            Verified = issues.Count == 0,
            Issues = issues,
            TraceableMessageCount = messageTraceability.TraceableMessageCount,
            TraceabilityGapCount = messageTraceability.TraceabilityGapCount + signalTraceability.TraceabilityGapCount
        };
    }

    /// <summary>
    /// Adds one issue, naming the suffix, for each entry of DefaultSettings.FileNamesToCheck that
    /// no file name ends with. It then adds one issue for each of three further required files that
    /// is absent.
    /// </summary>
    private static void AddMissingFileIssues(IReadOnlyList<GeneratedCodeFile> files, List<string> issues)
    {
        foreach (var suffix in DefaultSettings.FileNamesToCheck)
        {
            if (files.All(f => !f.FileName.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)))
            {
                issues.Add(StringTable.fop() + suffix + StringTable.dsh());
            }
        }

        // IsGeneratedSourceFile rejects names containing an underscore and files whose Category
        // contains the fqh() text, so such files do not count as present.
        if (files.All(static f => !IsGeneratedSourceFile(f, StringTable.gek())))
        {
            issues.Add(StringTable.foq());
        }

        if (files.All(static f => !IsGeneratedSourceFile(f, StringTable.fxe())))
        {
            issues.Add(StringTable.fos());
        }

        // Here the whole file name must match, not just its ending.
        if (files.All(static f => !f.FileName.Equals(StringTable.geg(), StringComparison.OrdinalIgnoreCase)))
        {
            issues.Add(StringTable.fot());
        }
    }

    /// <summary>
    /// Applies to every file ending in fxe() or gek(), including underscored ones, so each such
    /// file can add up to two issues.
    /// </summary>
    private static void AddContentMarkerIssues(IReadOnlyList<GeneratedCodeFile> files, List<string> issues)
    {
        foreach (var file in files.Where(static f =>
                     f.FileName.EndsWith(StringTable.fxe(), StringComparison.OrdinalIgnoreCase)
                     || f.FileName.EndsWith(StringTable.gek(), StringComparison.OrdinalIgnoreCase)))
        {
            // The required marker is matched case-sensitively, while the forbidden text in the
            // next check is found in any letter case.
            if (!file.Content.Contains(StringTable.fou(), StringComparison.Ordinal))
            {
                issues.Add(StringTable.fov() + file.FileName + StringTable.fow());
            }

            if (file.Content.Contains(StringTable.fox(), StringComparison.OrdinalIgnoreCase))
            {
                issues.Add(StringTable.fov() + file.FileName + StringTable.foy());
            }
        }
    }

    /// <summary>
    /// Checks the layout in two places: the list of generated names, and the actual output
    /// directory on disk.
    /// </summary>
    private static void AddDirectoryLayoutIssue(CodeGenerationResult generation, List<string> issues)
    {
        if (generation.Files.Any(static f => f.FileName.Equals(StringTable.hmg(), StringComparison.OrdinalIgnoreCase)))
        {
            issues.Add(StringTable.foz());
        }

        // The disk check runs only when a non-blank output directory was given.
        if (!string.IsNullOrWhiteSpace(generation.OutputDirectory) &&
            Directory.Exists(Path.Combine(generation.OutputDirectory, StringTable.fpa())))
        {
            issues.Add(StringTable.fpb());
        }
    }

    private static void AddFileNameIssues(IReadOnlyList<GeneratedCodeFile> files, List<string> issues)
    {
        foreach (var file in files)
        {
            // Each file whose name contains any whitespace character gets its own issue.
            if (file.FileName.Any(static c => char.IsWhiteSpace(c)))
            {
                issues.Add(string.Concat(StringTable.fpc(), file.FileName, StringTable.dsh()));
            }
        }

        // Only the first file with each ending is compared. If either file is missing, the stem
        // check is skipped, and AddMissingFileIssues reports the missing file instead.
        var mapHeader = files.FirstOrDefault(static f => f.FileName.EndsWith(StringTable.fpd(), StringComparison.OrdinalIgnoreCase));
        var mapSource = files.FirstOrDefault(static f => f.FileName.EndsWith(StringTable.fpe(), StringComparison.OrdinalIgnoreCase));
        if (mapHeader != null && mapSource != null)
        {
            // The stem is the name minus its suffix. For example, a 10-character name with a
            // 4-character suffix leaves its first 6 characters. Stems are compared without regard
            // to case.
            var headerStem = mapHeader.FileName[..^StringTable.fpd().Length];
            var sourceStem = mapSource.FileName[..^StringTable.fpe().Length];
            if (!headerStem.Equals(sourceStem, StringComparison.OrdinalIgnoreCase))
            {
                issues.Add(StringTable.fpf());
            }
        }
    }

    private static void VerifyMappingMarkers(IReadOnlyList<GeneratedCodeFile> files, List<string> issues)
    {
        var mapSource = files.FirstOrDefault(static f => f.FileName.EndsWith(StringTable.fpe(), StringComparison.OrdinalIgnoreCase));
        if (mapSource != null && !mapSource.Content.Contains(StringTable.fpg(), StringComparison.Ordinal))
        {
            issues.Add(StringTable.fph());
        }

        // decodeOrchestrator is chosen by the same rule as IsGeneratedSourceFile with the fxe()
        // suffix, and only the first match is checked.
        var decodeOrchestrator = files.FirstOrDefault(static f =>
            f.FileName.EndsWith(StringTable.fxe(), StringComparison.OrdinalIgnoreCase)
            && !f.FileName.Contains('_')
            && !f.Category.Contains(StringTable.fqh(), StringComparison.OrdinalIgnoreCase));
        if (decodeOrchestrator != null)
        {
            // Both markers are needed, and lacking either one adds this issue once.
            if (!decodeOrchestrator.Content.Contains(StringTable.fpi(), StringComparison.Ordinal)
                || !decodeOrchestrator.Content.Contains(StringTable.fpj(), StringComparison.Ordinal))
            {
                issues.Add(StringTable.fpk());
            }

            // The same fpl()/fpm() pair is also required in the gek() file by
            // VerifyStateRecoveryMarkers.
            if (!decodeOrchestrator.Content.Contains(StringTable.fpl(), StringComparison.Ordinal)
                || !decodeOrchestrator.Content.Contains(StringTable.fpm(), StringComparison.Ordinal))
            {
                issues.Add(StringTable.fpn());
            }
        }
    }

    private static (int TraceableMessageCount, int TraceabilityGapCount) VerifyMessageTraceability(
        NetworkDatabase filteredDatabase,
        IReadOnlyList<GeneratedCodeFile> files,
        List<string> issues)
    {
        var messages = filteredDatabase.Messages.Where(static m => m.IncludeInGeneration).ToList();
        // An empty selection is itself an issue and returns zero counts.
        if (messages.Count == 0)
        {
            issues.Add(StringTable.fpo());
            return (0, 0);
        }

        // All file contents are joined, so a name or id counts as present if it appears in any
        // file.
        var generatedText = string.Join('\n', files.Select(static f => f.Content));
        var traceableMessageCount = 0;
        var traceabilityGapCount = 0;
        foreach (var message in messages)
        {
            // The id can appear either in the elk() format, matched in any case, or as plain
            // decimal text. For example, CanId 256 is searched for as "256".
            var hexCanId = message.CanId.ToString(StringTable.elk());
            var decimalCanId = message.CanId.ToString();
            var hasName = generatedText.Contains(message.MessageName, StringComparison.Ordinal);
            var hasCanId = generatedText.Contains(hexCanId, StringComparison.OrdinalIgnoreCase) ||
                           generatedText.Contains(decimalCanId, StringComparison.Ordinal);
            // A message is traceable only when both its name and its id appear. Having either one
            // alone counts as a gap and adds its own issue.
            if (hasName && hasCanId)
            {
                traceableMessageCount++;
                continue;
            }

            traceabilityGapCount++;
            issues.Add($"{StringTable.foa()}{message.MessageName}{StringTable.fpp()}{message.CanId}{StringTable.fpq()}");
        }

        return (traceableMessageCount, traceabilityGapCount);
    }

    private static (int TraceableSignalCount, int TraceabilityGapCount) VerifySignalTraceability(
        NetworkDatabase filteredDatabase,
        IReadOnlyList<GeneratedCodeFile> files,
        List<string> issues)
    {
        // Signals are linked to selected messages without regard to case, unlike the name search
        // in the generated text.
        var selectedMessageNames = filteredDatabase.Messages
            .Where(static m => m.IncludeInGeneration)
            .Select(static m => m.MessageName)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        var relevantSignals = filteredDatabase.Signals
            .Where(s => selectedMessageNames.Contains(s.MessageName))
            .ToList();
        // Having no relevant signals is not an issue here, unlike the case of no selected
        // messages.
        if (relevantSignals.Count == 0)
        {
            return (0, 0);
        }

        var generatedText = string.Join('\n', files.Select(static f => f.Content));
        var traceableSignalCount = 0;
        var traceabilityGapCount = 0;
        foreach (var signal in relevantSignals)
        {
            // Only the signal name is searched, case-sensitively, across all files.
            if (generatedText.Contains(signal.SignalName, StringComparison.Ordinal))
            {
                traceableSignalCount++;
                continue;
            }

            traceabilityGapCount++;
            issues.Add($"{StringTable.eip()}{signal.SignalName}{StringTable.fpr()}{signal.MessageName}{StringTable.fps()}");
        }

        return (traceableSignalCount, traceabilityGapCount);
    }

    private static void VerifySynchronizationMarkers(IReadOnlyList<GeneratedCodeFile> files, List<string> issues)
    {
        var txSource = files.FirstOrDefault(static f => f.FileName.EndsWith(StringTable.fqs(), StringComparison.OrdinalIgnoreCase));
        // Without a file ending in fqs(), every check here is skipped, including the checks on the
        // map files.
        if (txSource == null)
        {
            return;
        }

        if (!txSource.Content.Contains(StringTable.fpt(), StringComparison.Ordinal))
        {
            issues.Add(StringTable.fpu());
        }

        if (!txSource.Content.Contains(StringTable.fpv(), StringComparison.Ordinal))
        {
            issues.Add(StringTable.fpw());
        }

        var mapHeader = files.FirstOrDefault(static f => f.FileName.EndsWith(StringTable.fpd(), StringComparison.OrdinalIgnoreCase));
        if (mapHeader != null && !mapHeader.Content.Contains(StringTable.fpx(), StringComparison.Ordinal))
        {
            issues.Add(StringTable.fpy());
        }

        var mapSource = files.FirstOrDefault(static f => f.FileName.EndsWith(StringTable.fpe(), StringComparison.OrdinalIgnoreCase));
        if (mapSource != null && !mapSource.Content.Contains(StringTable.fpz(), StringComparison.Ordinal))
        {
            issues.Add(StringTable.fqa());
        }
    }

    private static void VerifyStateRecoveryMarkers(IReadOnlyList<GeneratedCodeFile> files, List<string> issues)
    {
        // The file is found by the IsGeneratedSourceFile rule with the gek() suffix. If there is
        // none, nothing here is checked.
        var runtimeSource = files.FirstOrDefault(static f =>
            f.FileName.EndsWith(StringTable.gek(), StringComparison.OrdinalIgnoreCase)
            && !f.FileName.Contains('_')
            && !f.Category.Contains(StringTable.fqh(), StringComparison.OrdinalIgnoreCase));
        if (runtimeSource == null)
        {
            return;
        }

        if (!runtimeSource.Content.Contains(StringTable.fpl(), StringComparison.Ordinal)
            || !runtimeSource.Content.Contains(StringTable.fpm(), StringComparison.Ordinal))
        {
            issues.Add(StringTable.fqb());
        }

        if (!runtimeSource.Content.Contains(StringTable.fqc(), StringComparison.Ordinal))
        {
            issues.Add(StringTable.fqd());
        }

        var runtimeSignal = files.FirstOrDefault(static f => f.FileName.EndsWith(StringTable.fqt(), StringComparison.OrdinalIgnoreCase));
        // The check on the fqt() file runs only when that file exists.
        if (runtimeSignal != null)
        {
            if (!runtimeSignal.Content.Contains(StringTable.fqe(), StringComparison.Ordinal)
                || !runtimeSignal.Content.Contains(StringTable.fqf(), StringComparison.Ordinal))
            {
                issues.Add(StringTable.fqg());
            }
        }
    }

    /// <summary>
    /// Shared predicate: the suffix matches in any case, the name has no underscore, and Category
    /// does not contain the fqh() text in any case.
    /// </summary>
    internal static bool IsGeneratedSourceFile(GeneratedCodeFile file, string suffix)
    {
        return file.FileName.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)
            && !file.FileName.Contains('_')
            && !file.Category.Contains(StringTable.fqh(), StringComparison.OrdinalIgnoreCase);
    }
}
