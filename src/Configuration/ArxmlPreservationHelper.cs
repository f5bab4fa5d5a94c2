using System.Xml.Linq;
using App.Localization;
using PrivoTro.Models;

namespace Configuration;

/// <summary>
/// Shape helpers for <see cref="ArxmlPreservation"/>, the ARXML preservation capsule.
/// Package elements that are not reconstructed as first-class model types are kept as raw
/// XML in <see cref="ArxmlPreservation.ExtraPackageXml"/> so they survive a round trip.
/// </summary>
internal static class ArxmlPreservationHelper
{
    /// <summary>
    /// Short names of the packages that are reconstructed first-class and therefore need no residue.
    /// </summary>
    private static readonly HashSet<string> PackageElementNames = new(StringComparer.OrdinalIgnoreCase)
    {
        StringTable.glb(),
        StringTable.glc(),
        StringTable.gld(),
        StringTable.gle(),
        StringTable.glf(),
        StringTable.glg(),
        StringTable.glh()
    };

    /// <summary>
    /// Records every package subtree below the first package root whose short name is not one of
    /// <see cref="PackageElementNames"/> in <see cref="ArxmlPreservation.ExtraPackageXml"/>,
    /// creating the capsule when needed.
    /// </summary>
    public static void ImportExtraPackages(XDocument document, NetworkDatabase database)
    {
        // Only the first package element in document order is scanned, matched by local name
        // ignoring case and namespace. With none, nothing is recorded.
        var root = document.Descendants().FirstOrDefault(e => e.Name.LocalName.Equals(AutosarXmlSchema.ArPackageElementName, StringComparison.OrdinalIgnoreCase));
        if (root is null) return;

        foreach (var child in root.Elements().Where(e => e.Name.LocalName.Equals(AutosarXmlSchema.ElementsElementName, StringComparison.OrdinalIgnoreCase)))
        {
            // A child with no short name, or a blank one, is skipped and so is not kept.
            var shortNameNode = child.Elements().FirstOrDefault(e => e.Name.LocalName.Equals(AutosarXmlSchema.ShortNameElementName, StringComparison.OrdinalIgnoreCase));
            var shortName = shortNameNode?.Value?.Trim();
            if (string.IsNullOrWhiteSpace(shortName) || PackageElementNames.Contains(shortName)) continue; // reconstructed first-class already

            // The capsule is created only once something is kept. Entries already in it are
            // appended to, not replaced.
            database.ArxmlPreservation ??= new ArxmlPreservation();
            // Stored as one unindented string per kept element.
            database.ArxmlPreservation.ExtraPackageXml.Add(child.ToString(SaveOptions.DisableFormatting));
        }
    }

    /// <summary>
    /// Parses <see cref="ArxmlPreservation.ExtraPackageXml"/> back into elements for the writer.
    /// Blank entries are skipped; namespaceless elements are moved into <paramref name="packageNamespace"/>.
    /// </summary>
    public static IEnumerable<XElement> ParseExtraPackages(ArxmlPreservation preservation, XNamespace packageNamespace)
    {
        foreach (var extraPackageXml in preservation.ExtraPackageXml)
        {
            if (string.IsNullOrWhiteSpace(extraPackageXml)) continue;
            // This runs lazily during enumeration, so a malformed entry throws XmlException there
            // rather than at the call.
            var parsed = XElement.Parse(extraPackageXml, LoadOptions.PreserveWhitespace);
            // Only the top element is moved. Its namespaceless descendants keep no namespace.
            if (!parsed.Name.Namespace.Equals(packageNamespace) && parsed.Name.Namespace == XNamespace.None)
                parsed.Name = packageNamespace + parsed.Name.LocalName;
            yield return parsed;
        }
    }
}
