/*
 * Fills gaps in an imported network database in place and returns the same instance. It first
 * registers every ECU named as a transmitter or receiver. It then sets the frame format, send
 * type, transmitter, receivers and network name where they are missing, and finally passes the
 * database to NetworkFinalizer.Normalize. ECU registration runs before the defaults, so names
 * filled in afterwards ("Gateway" or the first ECU) are not added to Ecus by this code.
 */
using Configuration;
using PrivoTro.Models;
using System.IO;

namespace App.Dbc;

internal static class DefaultsApplier
{
    public static NetworkDatabase ApplyDefaults(NetworkDatabase database)
    {
        ArgumentNullException.ThrowIfNull(database, nameof(database));

        RegisterEcus(database);

        foreach (var message in database.Messages)
        {
            // Identifiers above 0x7FF do not fit the 11-bit standard CAN identifier, so such
            // messages are forced to the extended 29-bit format.
            if (message.CanId > 0x7FF && !message.FrameFormat.Equals("Extended", StringComparison.OrdinalIgnoreCase))
            {
                message.FrameFormat = "Extended";
            }

            if (message.CycleTime > 0 && string.IsNullOrWhiteSpace(message.SendType))
            {
                message.SendType = "Cyclic";
            }

            if (string.IsNullOrWhiteSpace(message.TransmitterEcu))
            {
                // Falls back to the first registered ECU, or to "Gateway" when no ECU exists.
                message.TransmitterEcu = database.Ecus.FirstOrDefault()?.EcuName ?? "Gateway";
            }
        }

        foreach (var signal in database.Signals)
        {
            if (string.IsNullOrWhiteSpace(signal.ReceiverEcu))
            {
                signal.ReceiverEcu = "Gateway";
            }
        }

        if (string.IsNullOrWhiteSpace(database.Network.NetworkName))
        {
            database.Network.NetworkName = Path.GetFileNameWithoutExtension(database.SourceFilePath) ?? "Network";
        }

        NetworkFinalizer.Normalize(database);
        return database;
    }

    internal static void RegisterEcus(NetworkDatabase database)
    {
        foreach (var message in database.Messages)
        {
            if (!string.IsNullOrWhiteSpace(message.TransmitterEcu)
                && database.Ecus.All(item => !item.EcuName.Equals(message.TransmitterEcu, StringComparison.OrdinalIgnoreCase)))
            {
                database.Ecus.Add(new EcuModel { EcuName = message.TransmitterEcu! });
            }
        }

        foreach (var signal in database.Signals)
        {
            // Receiver lists are comma-separated, so " BCM, ,GW" yields BCM and GW. Names are
            // compared case-insensitively against ECUs already present or just added, so "gw" is
            // not added once "GW" exists.
            var receivers = signal.ReceiverEcu.Split(',').Select(item => item.Trim()).Where(item => item.Length > 0).ToArray();
            for (var index = 0; index < receivers.Length; index++)
            {
                var ecuName = receivers[index];
                if (database.Ecus.All(item => !item.EcuName.Equals(ecuName, StringComparison.OrdinalIgnoreCase)))
                {
                    database.Ecus.Add(new EcuModel { EcuName = ecuName });
                }
            }
        }
    }
}
