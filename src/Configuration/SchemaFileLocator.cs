/*
 * Turns a required schema file name into a path, first through the registry and, failing that, by
 * asking the user with a message box and a file dialog. A chosen file is registered under the
 * required name, under its own name if that differs, and its folder is registered as a directory.
 * Later registry lookups therefore find it without prompting. Prompting happens only when the
 * registry allows it and a Windows Forms message loop is running; otherwise a miss returns false.
 */
using System.Windows.Forms;
using App.Localization;

namespace Configuration;

/// <summary>
/// Finds a schema file by name; when it is not registered and a desktop session is running,
/// asks the user to pick it and registers the choice.
/// </summary>
internal static class SchemaFileLocator
{
    public static bool TryLocateSchemaFile(string requiredFileName, out string resolvedPath)
    {
        // Only the last path segment is used as the required name.
        string normalizedRequirement = Path.GetFileName(requiredFileName.Trim());

        if (SchemaFileRegistry.TryGetRegisteredFile(normalizedRequirement, out resolvedPath))
            return true;

        // Without a running message loop no modal prompt is shown, so background use gets false
        // instead of a dialog.
        if (!SchemaFileRegistry.AllowInteractivePrompt || !Application.MessageLoop)
        {
            resolvedPath = string.Empty;
            return false;
        }

        string displayName = SchemaCatalog.NormalizeFileName(normalizedRequirement);

        string prompt =
            $"Required AUTOSAR schema is unavailable.{Environment.NewLine}{Environment.NewLine}" +
            $"Required file basename: {normalizedRequirement}{Environment.NewLine}" +
            $"Canonical size hint: {displayName}{StringTable.MissingSchemaHintSuffix()}{Environment.NewLine}{Environment.NewLine}" +
            "Open Vector Schema Management to install the managed bundle, or choose the file manually. " +
            "Cancel does not save a replacement import path." +
            $"{Environment.NewLine}{Environment.NewLine}Continue?";

        if (MessageBox.Show(
                prompt,
                "Missing LMU.xsd  -  Select schema",
                MessageBoxButtons.OKCancel,
                MessageBoxIcon.Information) != DialogResult.OK)
        {
            resolvedPath = string.Empty;
            return false;
        }

        var dialog = new OpenFileDialog
        {
            Title = "Select replacement schema: " + normalizedRequirement,
            Filter = "AUTOSAR schemas (*.xsd)|*.xsd|All files (*.*)|*.*",
            CheckFileExists = true,
            Multiselect = false,
            FileName = normalizedRequirement,
        };

        try
        {
            if (!string.IsNullOrWhiteSpace(SchemaFileRegistry.PreferredDirectory)
                && Directory.Exists(SchemaFileRegistry.PreferredDirectory))
            {
                dialog.InitialDirectory = SchemaFileRegistry.PreferredDirectory!;
            }

            // Cancelling either the message box or the file dialog returns false with an empty
            // path and registers nothing.
            if (dialog.ShowDialog() != DialogResult.OK
                || string.IsNullOrWhiteSpace(dialog.FileName))
            {
                resolvedPath = string.Empty;
                return false;
            }

            string selectedFullPath = Path.GetFullPath(dialog.FileName);
            string selectedName = Path.GetFileName(selectedFullPath);
            // RegisterFile throws FileNotFoundException if the file has vanished. That exception
            // leaves this method after the finally block disposes the dialog.
            SchemaFileRegistry.RegisterFile(normalizedRequirement, selectedFullPath);

            if (!selectedName.Equals(normalizedRequirement, StringComparison.OrdinalIgnoreCase))
                SchemaFileRegistry.RegisterFile(selectedName, selectedFullPath);

            string? selectedDir = Path.GetDirectoryName(selectedFullPath);
            // RegisterDirectory re-registers every .xsd in the folder by its own name. If that
            // folder also holds a file named as required, the mapping switches to that file.
            if (!string.IsNullOrWhiteSpace(selectedDir))
                SchemaFileRegistry.RegisterDirectory(selectedDir);

            // Reads back through the registry so the result reflects any remapping done by
            // RegisterDirectory. The selected path is a last resort.
            if (SchemaFileRegistry.TryGetRegisteredFile(normalizedRequirement, out resolvedPath))
                return true;

            resolvedPath = selectedFullPath;
            return File.Exists(resolvedPath);
        }
        finally
        {
            dialog.Dispose();
        }
    }
}
