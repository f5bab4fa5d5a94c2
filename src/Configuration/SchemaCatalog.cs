/*
 * Maps schema choices to file names and paths, and stores or reads the chosen file for a database.
 * ListSchemaFiles builds the choice list from the *.xsd files in the registry's preferred
 * directory, or from a fixed name list when that scan finds none, and orders it newest version
 * first. ResolveFileName turns a display name, file name or blank into a file name, defaulting
 * when nothing matches. ResolveSchemaPath, CheckSchemaVersion and the database accessors all go
 * through ResolveFileName.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;
using App.Localization;
using PrivoTro.Models;

namespace Configuration;

/// <summary>
/// Catalogue of the AUTOSAR schema files available for validation, and the schema file chosen for a database.
/// </summary>
internal static partial class SchemaCatalog
{
    public const string SchemaId = "AutosarSchema";
    public const string SchemaTitle = "AUTOSAR Schema";
    public const string DefaultSchemaFileName = "AUTOSAR_4-2-1.xsd";

    /// <summary>
    /// Serves as the choice list only when the directory scan finds nothing, and as a second
    /// whitelist in ResolveFileName for names not on disk.
    /// </summary>
    private static readonly string[] KnownSchemaFileNames =
    [
        StringTable.KnownSchemaFileName1(),
        DefaultSchemaFileName,
        StringTable.KnownSchemaFileName2(),
        StringTable.KnownSchemaFileName3(),
    ];

    internal enum VersionCheckResult
    {
        Compatible = 0,
        Incompatible = 1,
    }

    internal sealed record SchemaFileInfo(string FileName, string DisplayName, SchemaVersion SortKey)
    {
        public void Deconstruct(out string fileName, out string displayName, out SchemaVersion sortKey)
        {
            fileName = FileName;
            displayName = DisplayName;
            sortKey = SortKey;
        }
    }

    internal sealed record SchemaVersion(int Major, int Minor, int Patch)
    {
        /// <summary>
        /// Parses AUTOSAR_4-2-1.xsd as 4, 2, 1. A name the regex does not fit, including one with a
        /// folder part, yields 0.0.0. A digit run too large for int makes int.Parse throw.
        /// </summary>
        public static SchemaVersion Parse(string fileName)
        {
            Match match = VersionFileNameRegex().Match(fileName);
            return match.Success
                ? new SchemaVersion(
                    int.Parse(match.Groups[1].Value),
                    int.Parse(match.Groups[2].Value),
                    int.Parse(match.Groups[3].Value))
                : new SchemaVersion(0, 0, 0);
        }

        public void Deconstruct(out int major, out int minor, out int patch)
        {
            major = Major;
            minor = Minor;
            patch = Patch;
        }
    }

    /// <summary>
    /// Only AUTOSAR 4.0.3 schema files count as compatible; every other version is incompatible.
    /// </summary>
    public static VersionCheckResult CheckSchemaVersion(string? schemaFileName)
    {
        // The name is resolved first, so a blank selection is judged as the default
        // AUTOSAR_4-2-1.xsd, parsed as 4.2.1 and so Incompatible.
        SchemaVersion version = SchemaVersion.Parse(ResolveFileName(schemaFileName));
        return version is { Major: 4, Minor: 0, Patch: 3 }
            ? VersionCheckResult.Compatible
            : VersionCheckResult.Incompatible;
    }

    public static string? SchemasDirectory => SchemaFileRegistry.PreferredDirectory;

    public static IReadOnlyList<SchemaFileInfo> ListSchemaFiles()
    {
        List<SchemaFileInfo> available = [];

        if (!string.IsNullOrWhiteSpace(SchemaFileRegistry.PreferredDirectory)
            && Directory.Exists(SchemaFileRegistry.PreferredDirectory))
        {
            foreach (string path in Directory.EnumerateFiles(
                         SchemaFileRegistry.PreferredDirectory,
                         "*.xsd",
                         SearchOption.TopDirectoryOnly))
            {
                string fileName = Path.GetFileName(path);
                if (string.IsNullOrWhiteSpace(fileName))
                    continue;

                available.Add(new SchemaFileInfo(
                    fileName,
                    NormalizeFileName(fileName),
                    SchemaVersion.Parse(fileName)));
            }
        }

        // The known names replace the scan rather than extend it, so a single .xsd on disk hides
        // the whole fixed list.
        List<SchemaFileInfo> source = available.Count > 0
            ? available
            : KnownSchemaFileNames.Select(name => new SchemaFileInfo(name, NormalizeFileName(name), SchemaVersion.Parse(name))).ToList();

        // Orders by version descending, field by field, then by display name ignoring case. For
        // example, 4.3.0 precedes 4.2.1, and unversioned names (0.0.0) come last in alphabetical
        // order.
        return source
            .OrderByDescending(entry => entry.SortKey.Major)
            .ThenByDescending(entry => entry.SortKey.Minor)
            .ThenByDescending(entry => entry.SortKey.Patch)
            .ThenBy(entry => entry.DisplayName, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    public static IReadOnlyList<string> ListSchemaDisplayNames()
        => ListSchemaFiles().Select(entry => entry.DisplayName).ToList();

    /// <summary>
    /// AUTOSAR_4-2-1.xsd in any case becomes "AUTOSAR 4-2-1". Other names come back trimmed and
    /// without any folder part.
    /// </summary>
    public static string NormalizeFileName(string fileName)
    {
        string trimmed = Path.GetFileName(fileName.Trim());
        Match match = VersionFileNameRegex().Match(trimmed);

        return match.Success
            ? $"AUTOSAR {match.Groups[1].Value}-{match.Groups[2].Value}-{match.Groups[3].Value}"
            : trimmed;
    }

    /// <summary>
    /// Tries a display name from the current list first, then the bare file name if it is listed or
    /// known, else the default. Each step rescans the directory through ListSchemaFiles. For
    /// example, "autosar 4-2-1" matches a display name, while "C:\x\Foo.xsd" yields Foo.xsd only if
    /// Foo.xsd is listed or known.
    /// </summary>
    public static string ResolveFileName(string? selectedValue)
    {
        if (string.IsNullOrWhiteSpace(selectedValue))
            return DefaultSchemaFileName;

        string normalized = selectedValue.Trim();
        SchemaFileInfo? matchingSchema = ListSchemaFiles().FirstOrDefault(
            entry => entry.DisplayName.Equals(normalized, StringComparison.OrdinalIgnoreCase));
        if (matchingSchema is not null)
            return matchingSchema.FileName;

        string candidateFileName = Path.GetFileName(normalized);
        bool existsInAvailableSet = ListSchemaFiles()
            .Any(entry => entry.FileName.Equals(candidateFileName, StringComparison.OrdinalIgnoreCase));
        if (existsInAvailableSet || KnownSchemaFileNames.Any(name => name.Equals(candidateFileName, StringComparison.OrdinalIgnoreCase)))
            return candidateFileName;

        return DefaultSchemaFileName;
    }

    /// <summary>
    /// Tries the search directory if the file exists there, then the registry, then a
    /// preferred-directory path even if no file exists, then the bare name. The result is never
    /// null but may not exist.
    /// </summary>
    public static string ResolveSchemaPath(string? schemaFileName, string? searchDirectory = null)
    {
        string fileName = ResolveFileName(schemaFileName);
        if (!string.IsNullOrWhiteSpace(searchDirectory))
        {
            string localCandidate = Path.Combine(searchDirectory, fileName);
            if (File.Exists(localCandidate))
                return localCandidate;
        }
        if (SchemaFileRegistry.TryGetRegisteredFile(fileName, out string resolved))
            return resolved;

        if (!string.IsNullOrWhiteSpace(SchemaFileRegistry.PreferredDirectory))
            return Path.Combine(SchemaFileRegistry.PreferredDirectory, fileName);

        return fileName;
    }

    /// <summary>Returns the file name named last in the root element's schemaLocation attribute. Returns null if the snippet is not valid XML.</summary>
    public static string? ReadSchemaLocation(string arxmlSnippet)
    {
        if (string.IsNullOrWhiteSpace(arxmlSnippet))
            return null;

        try
        {
            XElement? root = XDocument.Parse(arxmlSnippet, LoadOptions.None).Root;
            if (root is null)
                return null;

            // Prefers the attribute in the string table's namespace, then any attribute whose
            // local name is schemaLocation in any case.
            string? schemaLocation = root.Attribute(XName.Get("schemaLocation", StringTable.SchemaLocationAttributeNamespace()))?.Value
                ?? root.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals("schemaLocation", StringComparison.OrdinalIgnoreCase))?.Value;
            if (string.IsNullOrWhiteSpace(schemaLocation))
                return null;

            // Tokens are split on single spaces only. With fewer than two tokens the result is
            // null; otherwise it is the last token's file name, so "ns a/b/X.xsd" gives X.xsd.
            string[] parts = schemaLocation.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return parts.Length < 2 ? null : Path.GetFileName(parts[^1]);
        }
        catch
        {
            return null;
        }
    }

    public static void SetSchemaFileName(NetworkDatabase database, string? schemaFileName)
    {
        ArgumentNullException.ThrowIfNull(database);
        database.MappingParameters[StringTable.SchemaFileParameterKey()] = ResolveFileName(schemaFileName);
    }

    public static string GetSchemaFileName(NetworkDatabase database)
    {
        // The file-name key wins over the display-name key. Either stored value is resolved again,
        // so one that no longer resolves falls back to the default.
        if (database.MappingParameters.TryGetValue(StringTable.SchemaFileParameterKey(), out string? stored))
            return ResolveFileName(stored);

        if (database.MappingParameters.TryGetValue(StringTable.SchemaDisplayNameParameterKey(), out string? displayName))
            return ResolveFileName(displayName);

        return DefaultSchemaFileName;
    }

    /// <summary>
    /// Anchored and case-insensitive, so only a bare name matches, with groups 1 to 3 holding the
    /// numbers.
    /// </summary>
    private static readonly Regex VersionFileNameRegexInstance = new(@"^AUTOSAR_(\d+)-(\d+)-(\d+)\.xsd$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

    private static Regex VersionFileNameRegex() => VersionFileNameRegexInstance;
}
