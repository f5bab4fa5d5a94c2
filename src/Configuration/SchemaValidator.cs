/*
 * Validates an XML string against a selected schema and returns the problems as text, giving an
 * empty list when nothing is reported. It resolves the schema name through the catalog and
 * registers the caller's directory, then the bundled schema folder. It then looks the file up in
 * the registry and, on a miss, through the interactive locator. An index schema beside the main
 * schema joins the same set, and includes are resolved relative to the main schema's folder.
 * Schema and XML faults during compile and read become messages.
 */
using System.Xml;
using System.Xml.Schema;
using App.Dbc;
using App.Dialogs;
using App.Localization;

namespace Configuration;

/// <summary>Validates XML text against the selected AUTOSAR schema and collects every message.</summary>
internal static class SchemaValidator
{
    public static IReadOnlyList<string> ValidateAgainstSchema(string xml, string? schemaFileName = null, string? schemaDirectory = null)
    {
        List<string> messages = [];
        string fileName = SchemaCatalog.ResolveFileName(schemaFileName);

        // Registered before the bundled folder, so for a name present in both, the bundled copy
        // overwrites this one.
        if (!string.IsNullOrWhiteSpace(schemaDirectory) && Directory.Exists(schemaDirectory))
            SchemaFileRegistry.RegisterDirectory(schemaDirectory);

        RegisterBundledSchemas();

        // The locator runs only on a registry miss and may show dialogs.
        if (!SchemaFileRegistry.TryGetRegisteredFile(fileName, out string schemaPath)
            && !SchemaFileLocator.TryLocateSchemaFile(fileName, out schemaPath))
        {
            messages.Add(StringTable.SchemaNotFoundPrefix() + fileName + StringTable.SchemaNotFoundSuffix());
            return messages;
        }

        if (!File.Exists(schemaPath))
        {
            messages.Add(StringTable.SchemaFileMissingPrefix() + schemaPath);
            return messages;
        }

        string? indexSchemaPath = SchemaFileRegistry.FindDirectoryIndexFile(schemaPath);
        var resolver = new SchemaXmlResolver(
            Path.GetDirectoryName(schemaPath) ?? throw new InvalidOperationException(StringTable.SchemaDirectoryUnknownMessage()));

        var schemas = new XmlSchemaSet { XmlResolver = resolver };

        var settings = new XmlReaderSettings
        {
            ValidationType = ValidationType.Schema,
            Schemas = schemas,
            XmlResolver = resolver,
            DtdProcessing = DtdProcessing.Prohibit,
        };
        // Collects both errors and warnings. Because a handler is attached, validation errors are
        // reported here instead of thrown, so reading goes on to the end.
        settings.ValidationEventHandler += (_, e) =>
        {
            if (e.Severity == XmlSeverityType.Error || e.Severity == XmlSeverityType.Warning)
                messages.Add(e.Message);
        };

        try
        {
            // The index schema is added before the main schema so its definitions are in the set
            // when the main schema is compiled. Adding and compiling inside the try turns schema
            // faults into messages instead of exceptions.
            if (indexSchemaPath is not null)
                schemas.Add(StringTable.IndexSchemaTargetNamespace(), indexSchemaPath);
            schemas.Add(StringTable.MainSchemaTargetNamespace(), schemaPath);
            schemas.Compile();
            using XmlReader reader = XmlReader.Create(new StringReader(xml), settings);
            // Reading every node is what drives validation; the nodes themselves are not used.
            while (reader.Read())
            {
            }
        }
        catch (XmlSchemaException ex)
        {
            messages.Add(StringTable.SchemaErrorPrefix() + ex.Message);
        }
        catch (XmlException ex)
        {
            messages.Add(StringTable.XmlErrorPrefix() + ex.Message);
        }

        return messages;
    }

    private static void RegisterBundledSchemas()
    {
        // All failures here are swallowed, so bundle problems never stop validation. A missing
        // schema is reported later by the lookup instead.
        try
        {
            string? directory = null;
            // The protected bundle folder is tried first, and any failure resolving it falls
            // through to the fallback folder.
            if (BundleLocator.IsProtectedBundleActive)
            {
                try
                {
                    directory = BundleLocator.ResolveProtectedDirectory(new[] { StringTable.SchemasFolderName() });
                }
                catch
                {
                    directory = null;
                }
            }

            if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
            {
                string fallback = BundleLocator.ResolveFallbackDirectory(new[] { StringTable.SchemasFolderName() });
                if (Directory.Exists(fallback))
                    directory = fallback;
            }

            // A folder with no .xsd files is not registered, so it never replaces the preferred
            // directory.
            if (!string.IsNullOrWhiteSpace(directory)
                && Directory.Exists(directory)
                && Directory.EnumerateFiles(directory, "*.xsd", SearchOption.TopDirectoryOnly).Any())
            {
                SchemaFileRegistry.RegisterDirectory(directory);
            }
        }
        catch
        {
        }
    }
}
