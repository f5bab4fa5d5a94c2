/*
 * Turns an operation status into a display label from EvOperationWindowStrings and a text color.
 * An undefined value falls back to its numeric text for the label and to the system control-text
 * color for the color.
 */
using PrivoTro.Resources;

namespace PrivoTro.Models.Security;

public static class SecurityOperationStatusDisplay
{
    public static string GetLabel(SecurityOperationStatus value) => value switch
    {
        SecurityOperationStatus.Idle => EvOperationWindowStrings.SecStatusIdle,
        SecurityOperationStatus.Running => EvOperationWindowStrings.SecStatusRunning,
        SecurityOperationStatus.Completed => EvOperationWindowStrings.SecStatusCompleted,
        SecurityOperationStatus.CompletedWithWarnings => EvOperationWindowStrings.SecStatusCompletedWithWarnings,
        SecurityOperationStatus.Failed => EvOperationWindowStrings.SecStatusFailed,
        _ => value.ToString()
    };

    /// <summary>
    /// Idle has no arm of its own, so it shares the SystemColors.ControlText fallback with
    /// undefined values.
    /// </summary>
    public static Color GetColor(SecurityOperationStatus value) => value switch
    {
        SecurityOperationStatus.Completed => Color.DarkGreen,
        SecurityOperationStatus.CompletedWithWarnings => Color.DarkOrange,
        SecurityOperationStatus.Failed => Color.DarkRed,
        SecurityOperationStatus.Running => Color.DodgerBlue,
        _ => SystemColors.ControlText
    };
}
