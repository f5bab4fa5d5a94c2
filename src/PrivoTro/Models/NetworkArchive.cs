namespace PrivoTro.Models;

/// <summary>
/// A network database as kept in an archive, with the fingerprint it had when it was stored.
/// </summary>
public sealed class NetworkArchive
{
    public NetworkDatabase Database { get; set; } = new();

    public string? InitialSemanticFingerprint { get; set; }

    public bool SemanticModelModified { get; set; }
}
