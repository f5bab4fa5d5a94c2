using PrivoTro.Models;

namespace Configuration;

/// <summary>Names of a database for the back end and the request the back end reads.</summary>
internal static class DatabaseFilters
{
    public static ToolParameters Build(
        CodeGenerationOptions options,
        string fixturePath,
        string outputDirectory,
        string databaseName,
        string dbcLabel,
        string? ecuNodeName) => new()
        {
            Mode = options.Mode.ToString(),
            FixturePath = fixturePath,
            OutputDirectory = outputDirectory,
            DatabaseName = databaseName,
            DbcLabel = dbcLabel,
            EcuNodeName = ecuNodeName
        };

    /// <summary>The network name, else the source file's name, else "Network".</summary>
    public static string GetDatabaseName(NetworkDatabase database, CodeGenerationOptions options)
    {
        if (!string.IsNullOrWhiteSpace(database.Network.NetworkName))
        {
            return database.Network.NetworkName.Trim();
        }

        string fileName = Path.GetFileNameWithoutExtension(database.SourceFilePath);
        return string.IsNullOrWhiteSpace(fileName) ? "Network" : fileName;
    }

    /// <summary>The database name as an identifier: every character other than a letter, digit or '_' becomes '_'.</summary>
    public static string ToIdentifier(string databaseName, CodeGenerationOptions options)
    {
        string label = new(databaseName.Select(static c => char.IsLetterOrDigit(c) && c < 128 || c == '_' ? c : '_').ToArray());
        return label.Length > 0 && char.IsDigit(label[0]) ? "_" + label : label;
    }
}

/// <summary>The parts of a database one ECU receives (Rx) or sends (Tx), as copies.</summary>
internal static class DatabaseSelector
{
    /// <summary>The messages with a signal that the ECU receives, with all their signals.</summary>
    public static NetworkDatabase SelectReceived(NetworkDatabase database, string ecuName)
    {
        HashSet<string> received = new(
            database.Signals.Where(signal => signal.ReceiverEcu.Split([',', ' ']).Any(receiver => receiver.Trim().Equals(ecuName, StringComparison.OrdinalIgnoreCase)))
                .Select(static signal => signal.MessageName),
            StringComparer.OrdinalIgnoreCase);
        return DatabaseStatistics.KeepMessages(database, message => received.Contains(message.MessageName));
    }

    /// <summary>The messages the ECU transmits, as sender or additional sender, with all their signals.</summary>
    public static NetworkDatabase SelectTransmitted(NetworkDatabase database, string ecuName) =>
        DatabaseStatistics.KeepMessages(database, message => message.TransmitterEcu.Equals(ecuName, StringComparison.OrdinalIgnoreCase)
            || message.AdditionalSenders.Contains(ecuName, StringComparer.OrdinalIgnoreCase));
}
