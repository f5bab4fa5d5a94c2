/*
 * Marks every ECU and every message of a database for generation, throwing ArgumentNullException
 * for a null database. Signals are not touched.
 */
using App.Localization;
using PrivoTro.Models;

namespace Configuration;

internal static class SelectionDefaults
{
    public static void IncludeAll(NetworkDatabase database)
    {
        ArgumentNullException.ThrowIfNull(database, StringTable.fkm());

        foreach (EcuModel ecu in database.Ecus)
        {
            ecu.IncludeInGeneration = true;
        }

        foreach (MessageModel message in database.Messages)
        {
            message.IncludeInGeneration = true;
        }
    }
}
