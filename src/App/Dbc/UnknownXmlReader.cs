using System.Xml.Linq;
using App.Localization;
using PrivoTro.Models;

namespace App.Dbc;

/// <summary>
/// The reader <see cref="DatabaseLoader.LoadXmlDatabase"/> picks for XML that holds no AUTOSAR
/// network description. The program converts between DBC and AUTOSAR XML only and knows no other
/// XML network format, so such a file is refused with a message that names it.
/// </summary>
internal static class UnknownXmlReader
{
    public static NetworkDatabase Read(string sourceFilePath, string sourceText)
    {
        string root = XDocument.Parse(sourceText).Root?.Name.LocalName ?? string.Empty;
        throw new InvalidDataException(Path.GetFileName(sourceFilePath ?? string.Empty) + ": the XML (root element '" + root
                                       + "') holds no " + StringTable.gzj() + " element, so it is no AUTOSAR network description this program reads.");
    }
}
