namespace App.Dialogs;

/// <summary>Help > About: the tool's name, version and configuration.</summary>
public sealed class AboutDialog(ProjectContext context) : TextViewerDialog(
    context,
    "About " + context.Configuration.Current.ToolName,
    $"{context.Configuration.Current.ToolName}{Environment.NewLine}Version {context.Configuration.Current.Version}{Environment.NewLine}Configuration {context.Configuration.Current.ConfigurationName}",
    true);

/// <summary>Help > Shortcuts: the keyboard shortcuts of the File menu.</summary>
public sealed class ShortcutsDialog(ProjectContext context) : TextViewerDialog(
    context,
    "Keyboard shortcuts",
    string.Join(Environment.NewLine, "Ctrl+N    New configuration", "Ctrl+O    Open", "Ctrl+S    Save"),
    true);
