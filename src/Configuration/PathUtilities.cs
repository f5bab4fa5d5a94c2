namespace Configuration;

internal static class PathUtilities
{
    /// <summary>
    /// Combines a relative path with a root folder and refuses a result that leaves the root, so
    /// "..\x" or an absolute path can never write outside the output folder.
    /// </summary>
    public static string ResolvePathBelowRoot(string root, string relativePath)
    {
        string fullRoot = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(Path.Combine(fullRoot, relativePath));
        if (!fullPath.StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException($"The path '{relativePath}' leaves the folder '{root}'.");
        }

        return fullPath;
    }
}
