/*
 * Outcome of writing generated files, with the trimmed destination folder on success.
 */
namespace Configuration
{
    internal sealed class WriteResult
    {
        public bool Success { get; init; }

        public string DestinationFolder { get; init; } = string.Empty;
    }
}
