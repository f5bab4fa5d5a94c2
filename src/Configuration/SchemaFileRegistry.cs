/*
 * Holds process-wide state: a case-insensitive map from bare schema file names to full paths, a
 * preferred directory, and a flag that lets the locator prompt. RegisterFile and RegisterDirectory
 * fill the map and move the preferred directory. TryGetRegisteredFile reads the map and, on a
 * miss, probes the preferred directory and registers what it finds. The map is accessed under a
 * lock, while the directory and the flag are plain static state.
 */
using App.Localization;

namespace Configuration;

/// <summary>Process-wide schema directory and the schema file locations registered by name.</summary>
internal static class SchemaFileRegistry
{
    private static readonly object sync = new();
    /// <summary>
    /// Keys are bare file names compared ignoring case, so AUTOSAR_4-2-1.xsd and autosar_4-2-1.XSD
    /// share one entry.
    /// </summary>
    private static readonly Dictionary<string, string> remapped = new(StringComparer.OrdinalIgnoreCase);
    private static string? preferredDirectory;

    public static bool AllowInteractivePrompt { get; set; } = true;

    public static string? PreferredDirectory
    {
        get => preferredDirectory;
        set => preferredDirectory = value;
    }

    public static void RegisterFile(string oldFileName, string newFullPath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(oldFileName);
        ArgumentException.ThrowIfNullOrWhiteSpace(newFullPath);

        string fileName = Path.GetFileName(oldFileName.Trim());
        string resolvedFull = Path.GetFullPath(newFullPath.Trim());
        // Only existing files are stored; a missing target throws before any state changes.
        if (!File.Exists(resolvedFull))
            throw new FileNotFoundException("Schema override path does not exist: " + resolvedFull, resolvedFull);

        lock (sync)
        {
            remapped[fileName] = resolvedFull;
            // Registering a file also moves the preferred directory to that file's folder.
            PreferredDirectory = Path.GetDirectoryName(resolvedFull);
        }
    }

    /// <summary>Sets the preferred folder and registers every *.xsd in it by file name, except the directory index schema.</summary>
    public static void RegisterDirectory(string? directory)
    {
        // Null or whitespace throws despite the nullable parameter type.
        ArgumentException.ThrowIfNullOrWhiteSpace(directory);

        string full = Path.GetFullPath(directory.Trim());
        // A missing directory is ignored and leaves the preferred directory unchanged.
        if (!Directory.Exists(full))
            return;

        PreferredDirectory = full;
        foreach (string path in Directory.EnumerateFiles(full, "*.xsd", SearchOption.TopDirectoryOnly))
        {
            string fileName = Path.GetFileName(path);
            if (string.IsNullOrWhiteSpace(fileName) || fileName.Equals(StringTable.DirectoryIndexSchemaFileName(), StringComparison.OrdinalIgnoreCase))
                continue;

            lock (sync)
                remapped[fileName] = path;
        }
    }

    public static bool TryGetRegisteredFile(string requiredFileName, out string resolvedPath)
    {
        string normalizedRequirement = Path.GetFileName(requiredFileName.Trim());

        lock (sync)
        {
            // An entry whose file was deleted counts as a miss without being removed, and the
            // preferred directory is tried next.
            if (remapped.TryGetValue(normalizedRequirement, out string? registeredPath) && File.Exists(registeredPath))
            {
                resolvedPath = registeredPath;
                return true;
            }
        }

        if (!string.IsNullOrWhiteSpace(PreferredDirectory))
        {
            string fromPreferred = Path.Combine(PreferredDirectory, normalizedRequirement);
            if (File.Exists(fromPreferred))
            {
                // A hit is registered, which also sets the preferred directory to that same
                // folder.
                RegisterFile(normalizedRequirement, fromPreferred);
                resolvedPath = fromPreferred;
                return true;
            }
        }

        resolvedPath = string.Empty;
        return false;
    }

    /// <summary>Returns the directory index schema next to the given schema file, or null if there is none.</summary>
    public static string? FindDirectoryIndexFile(string schemaPath)
    {
        string? dir = Path.GetDirectoryName(schemaPath);
        if (string.IsNullOrWhiteSpace(dir))
            return null;

        string candidate = Path.Combine(dir, StringTable.DirectoryIndexSchemaFileName());
        if (!File.Exists(candidate))
            return null;

        return candidate;
    }
}
