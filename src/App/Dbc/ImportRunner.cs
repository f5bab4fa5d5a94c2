/*
 * Normalizes the database's message DLCs, stores the resulting notes in its mapping parameters in
 * place of earlier ones, and returns them.
 */
using PrivoTro.Models;

namespace App.Dbc;

internal static class ImportRunner
{
    public static IReadOnlyList<ConversionMessage> Run(NetworkDatabase database)
    {
        ArgumentNullException.ThrowIfNull(database, nameof(database));

        var messages = DlcNormalizer.NormalizeMessages(database);
        IssueStorage.Save(database, messages);
        return messages;
    }
}
