namespace PrivoTro.Models;

/// <summary>
/// What an imported ARXML file holds beyond the model, kept so it can be written back.
/// </summary>
public sealed class ArxmlPreservation
{
    /// <summary>Package elements that the model does not rebuild, one unindented XML string each.</summary>
    public List<string> ExtraPackageXml { get; } = new();

    public ArxmlPreservation Clone()
    {
        ArxmlPreservation copy = new();
        copy.ExtraPackageXml.AddRange(ExtraPackageXml);
        return copy;
    }
}
