/*
 * Init-only result objects for sending a code, fetching usage and submitting feedback, each
 * pairing a success flag with a message that defaults to empty, not null.
 */
namespace PrineTec.Auth
{
    public sealed class SendCodeResult
    {
        public bool Success { get; init; }
        public string Message { get; init; } = string.Empty;
        public int CooldownSecondsRemaining { get; init; }
        public bool AlreadyRegistered { get; init; }
    }

    public sealed class VegaAiUsageResponse
    {
        public bool Success { get; init; }
        public string Message { get; init; } = string.Empty;
        /// <summary>
        /// Nullable, so check it before reading the summary.
        /// </summary>
        public VegaAiUsageSummary? Usage { get; init; }
    }

    public sealed class FeedbackSubmissionResult
    {
        public bool Success { get; init; }
        public string Message { get; init; } = string.Empty;
    }
}
