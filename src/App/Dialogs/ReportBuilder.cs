/*
 * Takes a finished generation result and returns a new result that adds statistics, a verification
 * outcome and summary insights. BuildReport copies the original fields, computes the statistics,
 * runs CodeValidator, and passes both outputs to VerificationSummary. The Stopwatch overload
 * simply forwards its elapsed time.
 */
using System.Diagnostics;
using Configuration;
using PrivoTro.Models;

namespace App.Dialogs;

internal static class ReportBuilder
{
    public static CodeGenerationResult BuildReport(
        CodeGenerationResult result,
        NetworkContext network,
        GenerationPlan plan,
        TimeSpan elapsed)
    {
        // The inputs are checked before any work is done. Elapsed is a value type and needs no
        // check.
        ArgumentNullException.ThrowIfNull(result);
        ArgumentNullException.ThrowIfNull(network);
        ArgumentNullException.ThrowIfNull(plan);

        GenerationStatistics metrics = BuildQualityMetrics(network, plan, result, elapsed);
        CodeValidator.ValidationReport validation = CodeValidator.Validate(network, plan, result);
        // The insights depend on both the metrics and the validation, so those two must be
        // computed first.
        List<string> insights = VerificationSummary.Summarize(network, plan, result, metrics, validation).ToList();

        // The input result is not changed. A new instance carries the original fields plus the
        // report data.
        return new CodeGenerationResult
        {
            Success = result.Success,
            Status = result.Status,
            Files = result.Files,
            Messages = result.Messages,
            OutputDirectory = result.OutputDirectory,
            WarningCount = result.WarningCount,
            ErrorCount = result.ErrorCount,
            Metrics = metrics,
            OutputVerified = validation.Verified,
            EngineeringInsights = insights,
            CalculationMethodology = VerificationSummary.Description,
            VerificationIssues = validation.Issues
        };
    }

    public static CodeGenerationResult BuildReport(
        CodeGenerationResult result,
        NetworkContext network,
        GenerationPlan plan,
        Stopwatch stopwatch)
    {
        // Elapsed is read at this call, so a stopwatch that is still running gives the time up to
        // this point.
        return BuildReport(result, network, plan, stopwatch.Elapsed);
    }

    private static GenerationStatistics BuildQualityMetrics(
        NetworkContext network,
        GenerationPlan plan,
        CodeGenerationResult result,
        TimeSpan elapsed)
    {
        // The 0.001 ms floor keeps the throughput division from dividing by zero when the elapsed
        // time is zero.
        double elapsedMs = Math.Max(0.001, elapsed.TotalMilliseconds);
        // Sizes are UTF-8 byte counts, not character counts.
        int totalBytes = result.Files.Sum(file => System.Text.Encoding.UTF8.GetByteCount(file.Content));
        // The selected count comes from the filtered database, while the source counts below come
        // from the unfiltered one.
        int selectedMessages = network.FilteredDatabase.Messages.Count(message => message.IncludeInGeneration);
        CodeValidator.ValidationReport validation = CodeValidator.Validate(network, plan, result);

        return new GenerationStatistics
        {
            ElapsedMs = elapsedMs,
            SourceMessageCount = network.Database.Messages.Count,
            SourceSignalCount = network.Database.Signals.Count,
            SourceEcuCount = network.Database.Ecus.Count,
            SelectedMessageCount = selectedMessages,
            GeneratedFileCount = result.Files.Count,
            GeneratedBytes = totalBytes,
            ThroughputKiBps = totalBytes / elapsedMs * 1000.0 / 1024.0,
            TraceableMessageCount = validation.TraceableMessageCount,
            TraceabilityGapCount = validation.TraceabilityGapCount
        };
    }
}
