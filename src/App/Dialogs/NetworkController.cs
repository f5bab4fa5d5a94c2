using App.Dbc;
using App.Localization;
using Configuration;
using PrivoTro.Models;

namespace App.Dialogs;

/// <summary>
/// Holds the CAN network database of the Generation tab: the source file, the output folder, the
/// loaded database and the messages of the last load. Load and Reset notify subscribers.
/// </summary>
public sealed class NetworkController
{
    private readonly FileLogger logger;

    public NetworkController(AppConfig configuration, FileLogger logger)
    {
        this.logger = logger;
        this.SourceFilePath = configuration.LastFile;
        this.OutputFolderPath = configuration.LastOutputFolder;
    }

    public event EventHandler? StatusChanged;

    public string? SourceFilePath { get; set; }

    public string? OutputFolderPath { get; set; }

    public NetworkDatabase? Database { get; private set; }

    public NetworkLoadStatus Status { get; private set; } = NetworkLoadStatus.NotLoaded;

    public IReadOnlyList<ConversionMessage> Messages { get; private set; } = Array.Empty<ConversionMessage>();

    /// <summary>
    /// Reads the source file with the reader its extension selects, normalises it and validates it:
    /// Validated without error findings, Loaded with them. Any failure gives Failed, no database and
    /// the failure as the only message.
    /// </summary>
    public void Load()
    {
        string path = this.SourceFilePath?.Trim() ?? string.Empty;
        try
        {
            if (path.Length == 0)
            {
                throw new InvalidOperationException("No network database file is selected.");
            }

            // DBC files are read byte for byte (Latin-1), as the DBC writer writes them.
            string text = Path.GetExtension(path).Equals(StringTable.frl(), StringComparison.OrdinalIgnoreCase)
                ? DatabaseReader.ReadAllText(path)
                : File.ReadAllText(path);
            NetworkDatabase database = DatabaseLoader.LoadByExtension(path, text);
            ImportRunner.Run(database);
            List<ConversionMessage> messages = global::App.Dbc.DatabaseValidator.CollectDatabaseMessages(database);
            this.Database = database;
            this.Messages = messages;
            this.Status = messages.Any(static message => message.Level == ConversionMessageLevel.Error)
                ? NetworkLoadStatus.Loaded
                : NetworkLoadStatus.Validated;
            this.logger.Log($"Network database loaded: {path} ({database.Messages.Count} messages, {messages.Count} findings)");
        }
        catch (Exception ex)
        {
            this.Database = null;
            this.Messages = [new ConversionMessage(ConversionMessageLevel.Error, $"Could not read {path}: {ex.Message}")];
            this.Status = NetworkLoadStatus.Failed;
            this.logger.LogError($"Failed to read '{path}'.", ex);
        }

        this.StatusChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Takes the database as the Generation tab has edited it (its selection).</summary>
    public void UpdateDatabase(NetworkDatabase? database)
    {
        this.Database = database;
    }

    public void Reset()
    {
        this.SourceFilePath = string.Empty;
        this.OutputFolderPath = string.Empty;
        this.Database = null;
        this.Status = NetworkLoadStatus.NotLoaded;
        this.Messages = Array.Empty<ConversionMessage>();
        this.StatusChanged?.Invoke(this, EventArgs.Empty);
    }
}
