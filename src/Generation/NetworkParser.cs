/*
 * Reads a network database from a file, choosing the DBC loader or the XML loader by file
 * extension, and writes a database back out as text through the same loader.
 */
using App.Dbc;
using App.Localization;
using Configuration;
using PrivoTro.Models;

namespace Generation;

internal sealed class NetworkParser : DatabaseSerializer
{
    /// <summary>
    /// Any extension other than the DBC one, compared case-insensitively, is read as XML text.
    /// </summary>
    public override NetworkDatabase Parse(string path)
    {
        // A null, empty or blank path throws here, before any file is touched.
        ArgumentException.ThrowIfNullOrWhiteSpace(path, StringTable.dxj());

        if (!Path.GetExtension(path).Equals(StringTable.frl(), StringComparison.OrdinalIgnoreCase))
        {
            return DatabaseLoader.LoadXmlDatabase(path, File.ReadAllText(path));
        }

        // DBC text is read through DatabaseReader rather than File.ReadAllText as in the XML
        // branch.
        return DatabaseLoader.LoadDbcFile(path, DatabaseReader.ReadAllText(path));
    }

    public override string Serialize(NetworkDatabase database, bool indent = true)
    {
        return DatabaseLoader.SerializeDatabase(database, indent);
    }
}
