using PrivoTro.Models;

namespace Configuration;

/// <summary>
/// Folds preservation capsules and the source path from a prior <see cref="NetworkDatabase"/>
/// into a fresh one wherever the fresh one lacks them.
/// </summary>
internal static class NetworkDatabaseMerger
{
    /// <summary>
    /// Copies the prior capsules and source path into <paramref name="target"/> only where the target has none.
    /// </summary>
    public static void MergeMissingPreservation(NetworkDatabase target, NetworkDatabase prior)
    {
        // Cloned so target and prior never share one capsule. A target capsule that already
        // exists, even an empty one, is left as it is.
        if (target.DbcPreservation is null && prior.DbcPreservation is not null)
            target.DbcPreservation = prior.DbcPreservation.Clone();

        if (target.ArxmlPreservation is null && prior.ArxmlPreservation is not null)
            target.ArxmlPreservation = prior.ArxmlPreservation.Clone();

        // A whitespace-only path counts as missing.
        if (string.IsNullOrWhiteSpace(target.SourceFilePath) && !string.IsNullOrWhiteSpace(prior.SourceFilePath))
            target.SourceFilePath = prior.SourceFilePath;
    }
}
