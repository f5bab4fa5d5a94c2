/*
 * Persists import notes in the database's MappingParameters string map and reads them back in
 * order. Each note gets one Level entry and one Text entry under an increasing index, and a count
 * entry records how many there are. Save always clears the previous set first, so Load sees only
 * the latest notes.
 */
using PrivoTro.Models;
using System.Globalization;

namespace App.Dbc;

internal static class IssueStorage
{
    private const string CountKey = "Import.Issue.Count";

    public static void Save(NetworkDatabase database, IEnumerable<ConversionMessage> messages)
    {
        ArgumentNullException.ThrowIfNull(database, nameof(database));
        ArgumentNullException.ThrowIfNull(messages, nameof(messages));

        // Clearing first removes entries from an earlier, longer list that the new indices would
        // not overwrite.
        Clear(database);

        var issueCount = 0;
        foreach (var message in messages)
        {
            database.MappingParameters[$"Import.Issue.{issueCount}.Level"] = message.Level.ToString();
            database.MappingParameters[$"Import.Issue.{issueCount}.Text"] = message.Text;
            issueCount++;
        }

        // With no notes the count key stays absent, because Clear removed it, and Load treats that
        // as an empty list.
        if (issueCount > 0)
        {
            database.MappingParameters[CountKey] = issueCount.ToString(CultureInfo.InvariantCulture);
        }
    }

    public static IReadOnlyList<ConversionMessage> Load(NetworkDatabase database)
    {
        ArgumentNullException.ThrowIfNull(database, nameof(database));

        if (!database.MappingParameters.TryGetValue(CountKey, out var countText)
            || !int.TryParse(countText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var count)
            || count <= 0)
        {
            return Array.Empty<ConversionMessage>();
        }

        var messages = new List<ConversionMessage>(count);
        for (var index = 0; index < count; index++)
        {
            // Indices missing either entry or holding blank text are skipped instead of failing
            // the load.
            if (database.MappingParameters.TryGetValue($"Import.Issue.{index}.Level", out var levelText)
                && database.MappingParameters.TryGetValue($"Import.Issue.{index}.Text", out var text)
                && !string.IsNullOrWhiteSpace(text))
            {
                // Level names match case-insensitively; an unrecognised level falls back to
                // Message.
                if (!Enum.TryParse<ConversionMessageLevel>(levelText, true, out var level))
                {
                    level = ConversionMessageLevel.Message;
                }

                messages.Add(new ConversionMessage(level, text));
            }
        }

        return messages;
    }

    public static void Clear(NetworkDatabase database)
    {
        ArgumentNullException.ThrowIfNull(database, nameof(database));

        // If the count cannot be parsed, the count key is still removed below, but the per-index
        // entries stay in place.
        if (database.MappingParameters.TryGetValue(CountKey, out var countText)
            && int.TryParse(countText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var count))
        {
            for (var index = 0; index < count; index++)
            {
                database.MappingParameters.Remove($"Import.Issue.{index}.Level");
                database.MappingParameters.Remove($"Import.Issue.{index}.Text");
            }
        }

        database.MappingParameters.Remove(CountKey);
    }
}
