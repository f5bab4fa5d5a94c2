using PrivoTro.Conversion;

namespace PrivoTro.Models;

/// <summary>
/// Counts and subsets of a network database by its generation selection.
/// </summary>
public static class DatabaseStatistics
{
    /// <summary>The names of the ECUs selected for generation, each once, blank names left out.</summary>
    public static IReadOnlyList<string> GetNodes(NetworkDatabase database)
        => database.Ecus
            .Where(static ecu => ecu.IncludeInGeneration && !string.IsNullOrWhiteSpace(ecu.EcuName))
            .Select(static ecu => ecu.EcuName)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>The number of messages selected for generation.</summary>
    public static int CountNeurons(NetworkDatabase database)
        => database.Messages.Count(static message => message.IncludeInGeneration);

    /// <summary>
    /// A copy of the database that holds only the messages selected for generation and their
    /// signals; the ECUs and everything else are kept.
    /// </summary>
    public static NetworkDatabase KeepSelectedMessages(NetworkDatabase database)
        => KeepMessages(database, static message => message.IncludeInGeneration);

    /// <summary>A copy of the database with only the messages that match and their signals.</summary>
    internal static NetworkDatabase KeepMessages(NetworkDatabase database, Func<MessageModel, bool> keep)
    {
        NetworkDatabase subset = NetworkDatabaseSnapshot.FromDatabase(database).ToDatabase();
        subset.Messages.RemoveAll(message => !keep(message));
        HashSet<string> kept = new(subset.Messages.Select(static message => message.MessageName), StringComparer.OrdinalIgnoreCase);
        subset.Signals.RemoveAll(signal => !kept.Contains(signal.MessageName));
        return subset;
    }
}
