/*
 * Outcome of a script run; ProcessRunner uses exit code -1 when no real exit code exists.
 */
namespace Configuration
{
    internal sealed class ProcessResult
    {
        public bool Success { get; init; }

        public int ExitCode { get; init; }

        public IReadOnlyList<string> OutputLines { get; init; } = Array.Empty<string>();
    }
}
