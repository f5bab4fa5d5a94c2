using System.Xml;

namespace Configuration;

/// <summary>
/// Resolves a schema's includes and imports against the schema's folder and reads local files only,
/// so validation never goes to the network. A referenced file that is not where its path points is
/// looked up by name in the schema folder.
/// </summary>
internal sealed class SchemaXmlResolver(string schemaDirectory) : XmlUrlResolver
{
    private readonly Uri directoryUri = new(Path.GetFullPath(schemaDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);

    public override Uri ResolveUri(Uri? baseUri, string? relativeUri)
    {
        Uri resolved = base.ResolveUri(baseUri is { IsAbsoluteUri: true } ? baseUri : this.directoryUri, relativeUri);
        if (resolved.IsFile && !File.Exists(resolved.LocalPath))
        {
            string inFolder = Path.Combine(this.directoryUri.LocalPath, Path.GetFileName(resolved.LocalPath));
            if (File.Exists(inFolder))
            {
                return new Uri(inFolder);
            }
        }

        return resolved;
    }

    public override object? GetEntity(Uri absoluteUri, string? role, Type? ofObjectToReturn)
    {
        if (!absoluteUri.IsFile)
        {
            throw new XmlException($"Only local schema files are read, not '{absoluteUri}'.");
        }

        return File.OpenRead(absoluteUri.LocalPath);
    }
}
