/*
 * Normalizes the archive's database before recording its JSON as the baseline fingerprint, then
 * marks the semantic model unmodified.
 */
using App.Dbc;
using PrivoTro.Models;

namespace Configuration;

internal static class DatabaseArchiveInitializer
{
    public static void Initialize(NetworkArchive archive)
    {
        NetworkFinalizer.Normalize(archive.Database);
        archive.InitialSemanticFingerprint = NetworkDatabaseJson.ToJson(archive.Database);
        archive.SemanticModelModified = false;
    }
}
