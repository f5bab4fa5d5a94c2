/*
 * Holds validation output: a report of counts and messages, a cleaned routing table, and every
 * checked row wrapped with its status and issues.
 */
namespace PrivoTro.Models.Gateway;

public sealed class RoutingValidationResult
{
    public RoutingValidationReport Report { get; init; } = new();

    public RoutingTableModel CleanedRoutingTable { get; init; } = new();

    public List<ValidatedRoutingRow> AllRows { get; } = [];
}

public sealed class RoutingValidationReport
{
    public int TotalRoutes { get; set; }

    public int ValidRoutes { get; set; }

    public int InvalidRoutes { get; set; }

    public int Warnings { get; set; }

    public int Errors { get; set; }

    public int DuplicatesRemoved { get; set; }

    public int ExportableRoutes { get; set; }

    public int ConflictsDetected { get; set; }

    public int TraceableRouteCount { get; set; }

    public int TraceabilityGapCount { get; set; }

    public DateTime ValidatedAtUtc { get; set; } = DateTime.UtcNow;

    public List<string> ErrorMessages { get; } = [];

    public List<string> WarningMessages { get; } = [];
}

public sealed class ValidatedRoutingRow
{
    /// <summary>
    /// Wraps the row as given. It is init-only, so the wrapper cannot point to another row later.
    /// </summary>
    public RoutingTableRow Row { get; init; } = new();

    /// <summary>
    /// The enum status and the string status are separate fields. With their defaults both read
    /// Valid, but setting one does not update the other.
    /// </summary>
    public RoutingValidationStatus Status { get; set; }

    public string ValidationStatus { get; set; } = Texts.RoutingValidationStatusValid;

    public string ValidationNotes { get; set; } = string.Empty;

    /// <summary>
    /// A get-only list that issues are appended to as they are found.
    /// </summary>
    public List<string> Issues { get; } = [];
}
