namespace PrineTec.Auth.Feedback;

/// <summary>
/// Per-session rate limit for feedback submissions (does not persist across process restart).
/// </summary>
public static class SubmitCooldownTracker
{
    /// <summary>
    /// Each scope has its own timestamp, so sending feedback does not block a custom software
    /// request.
    /// </summary>
    private static DateTime? _feedbackSubmitUtc;
    private static DateTime? _customSoftwareSubmitUtc;

    /// <summary>Remaining seconds before the next send of this scope is allowed; 0 if allowed now.</summary>
    public static int GetRemainingSeconds(SubmitCooldownScope scope)
    {
        // A scope that is not listed has no timestamp and is never limited.
        var last = scope switch
        {
            SubmitCooldownScope.Feedback => _feedbackSubmitUtc,
            SubmitCooldownScope.CustomSoftwareRequest => _customSoftwareSubmitUtc,
            _ => null
        };

        if (last is null)
            return 0;

        var elapsed = (DateTime.UtcNow - last.Value).TotalSeconds;
        // The cast truncates. For example, 59.9 seconds elapsed gives 60 - 59 = 1, and 61 seconds
        // gives max(0, -1) = 0.
        return Math.Max(0, FeedbackDefaults.SubmitCooldownSeconds - (int)elapsed);
    }

    /// <summary>Call after a successful submit so the next submit within the window is rate-limited.</summary>
    public static void MarkSubmitted(SubmitCooldownScope scope)
    {
        // Only a successful submit should set this, otherwise a failed send would still start the
        // wait.
        var now = DateTime.UtcNow;
        switch (scope)
        {
            case SubmitCooldownScope.Feedback:
                _feedbackSubmitUtc = now;
                break;
            case SubmitCooldownScope.CustomSoftwareRequest:
                _customSoftwareSubmitUtc = now;
                break;
        }
    }
}
