/*
 * Holds the figures of one generation run as init-only values: the size of the input database, the
 * output volume, the speed and the traceability counts.
 */
namespace App.Dialogs;

internal sealed class GenerationStatistics
{
    public double ElapsedMs { get; init; }

    public int SourceMessageCount { get; init; }

    public int SourceSignalCount { get; init; }

    public int SourceEcuCount { get; init; }

    public int SelectedMessageCount { get; init; }

    public int GeneratedFileCount { get; init; }

    public long GeneratedBytes { get; init; }

    /// <summary>Generated kibibytes per second.</summary>
    public double ThroughputKiBps { get; init; }

    public int TraceableMessageCount { get; init; }

    public int TraceabilityGapCount { get; init; }
}
