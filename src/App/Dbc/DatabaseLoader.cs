/*
 * Chooses a reader for network database text by file extension and, for XML, by whether any
 * element has a given local name. The path and the already read text pass straight through to the
 * chosen reader.
 */
using System;
using System.IO;
using System.Linq;
using PrivoTro.Models;
using System.Xml.Linq;
using App.Localization;
using Configuration;

namespace App.Dbc;

/// <summary>
/// Picks a network file loader from the file extension and, for XML input, from its
/// content. The two serializers let callers force a specific emitter regardless of
/// input format.
/// </summary>
internal static class DatabaseLoader
{
    public static NetworkDatabase LoadByExtension(string sourceFilePath, string sourceText)
    {
        // GetExtension keeps the leading dot and gives an empty string when there is none. Both
        // checks ignore case.
        string extension = Path.GetExtension(sourceFilePath);

        if (extension.Equals(StringTable.frl(), StringComparison.OrdinalIgnoreCase))
        {
            return LoadDbcFile(sourceFilePath, sourceText);
        }

        if (extension.Equals(StringTable.gqd(), StringComparison.OrdinalIgnoreCase))
        {
            return LoadXmlDatabase(sourceFilePath, sourceText);
        }

        throw new InvalidOperationException(
            StringTable.gtt() + extension + StringTable.gqf());
    }

    public static NetworkDatabase LoadDbcFile(string sourceFilePath, string sourceText)
    {
        return DbcReader.Read(sourceFilePath, sourceText);
    }

    public static NetworkDatabase LoadXmlDatabase(string sourceFilePath, string sourceText)
    {
        // Parse throws on malformed text before either reader runs. Descendants searches every
        // depth, root included, and matching on LocalName ignores any namespace.
        if (!XDocument.Parse(sourceText, LoadOptions.PreserveWhitespace).Descendants()
            .Any(element => element.Name.LocalName.Equals(StringTable.gzj(), StringComparison.OrdinalIgnoreCase)))
        {
            return UnknownXmlReader.Read(sourceFilePath, sourceText);
        }

        return ArxmlReader.Read(sourceFilePath, sourceText);
    }

    /// <summary>
    /// A call that passes only the database binds to the overload below, so this emitter is reached
    /// only when the flag is given explicitly.
    /// </summary>
    public static string SerializeDatabase(NetworkDatabase database, bool useLegacyReceiverKeyword = false)
    {
        return DbcExporter.ExportDatabase(database, useLegacyReceiverKeyword);
    }

    public static string SerializeDatabase(NetworkDatabase database)
    {
        return NetworkXmlExporter.ExportDatabaseToXml(database);
    }
}
