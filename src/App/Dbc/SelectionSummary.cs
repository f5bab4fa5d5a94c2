namespace App.Dbc;

/// <summary>
/// Aggregated selection counts: selected and total ECUs and messages, plus the selected ECU names.
/// </summary>
public sealed class SelectionSummary
{
    /// <summary>ECUs currently selected.</summary>
    public int SelectedEcuCount { get; init; }

    /// <summary>Total ECU count.</summary>
    public int TotalEcuCount { get; init; }

    /// <summary>Messages currently selected.</summary>
    public int SelectedMessageCount { get; init; }

    /// <summary>Total message count.</summary>
    public int TotalMessageCount { get; init; }

    /// <summary>Names of the selected ECUs.</summary>
    public IReadOnlyList<string> SelectedEcuNames { get; init; } = Array.Empty<string>();
}
