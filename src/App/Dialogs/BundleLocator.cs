namespace App.Dialogs;

/// <summary>
/// Finds the program's data folders (templates, schemas, resources, documents).
/// </summary>
internal static class BundleLocator
{
    /// <summary>There is no protected bundle in this build.</summary>
    public static bool IsProtectedBundleActive => false;

    /// <summary>
    /// Looks for the relative path in the program folder and then in each folder above it; when it
    /// is found nowhere, the path below the program folder is returned.
    /// </summary>
    public static string FindUp(params string[] relativeParts)
    {
        string relative = Path.Combine(relativeParts);
        for (DirectoryInfo? folder = new(AppDomain.CurrentDomain.BaseDirectory); folder is not null; folder = folder.Parent)
        {
            string candidate = Path.Combine(folder.FullName, relative);
            if (File.Exists(candidate) || Directory.Exists(candidate))
            {
                return candidate;
            }
        }

        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relative);
    }

    public static string ResolveProtectedDirectory(string[] relativeParts) =>
        throw new InvalidOperationException("No protected bundle is active.");

    public static string ResolveFallbackDirectory(string[] relativeParts) => FindUp(relativeParts);
}

internal static class PathDefaults
{
    /// <summary>The sample folder that ships with the program, or null without one.</summary>
    public static string? GetDefaultSourceFolder()
    {
        string samples = BundleLocator.FindUp("Samples");
        return Directory.Exists(samples) ? samples : null;
    }

    public static string GetDefaultOutputFolder() =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "PrivoTro", "Output");
}

internal static class EnvironmentReader
{
    public static string GetVariable(string name, string defaultValue) =>
        Environment.GetEnvironmentVariable(name) is { Length: > 0 } value ? value : defaultValue;

    /// <summary>The name as a folder name: characters a file name can't hold become '_'; a blank name gives the fallback.</summary>
    public static string ToFolderName(string name, string fallback)
    {
        char[] invalid = Path.GetInvalidFileNameChars();
        string folder = new(name.Trim().Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        return folder.Trim('.').Length == 0 ? fallback : folder;
    }
}
