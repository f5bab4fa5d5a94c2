using PrivoTro.Models;

namespace Configuration;

/// <summary>
/// Brings the cross references of a network database into one form, so that equal content gives an
/// equal model: names trimmed, each ECU once, each signal naming its message as the message spells
/// it, and each receiver list written as "A,B" with every receiver once.
/// </summary>
internal static class NetworkFinalizer
{
    public static void Normalize(NetworkDatabase database)
    {
        ArgumentNullException.ThrowIfNull(database);

        HashSet<string> ecuNames = new(StringComparer.OrdinalIgnoreCase);
        foreach (EcuModel ecu in database.Ecus)
        {
            ecu.EcuName = ecu.EcuName.Trim();
        }

        // The first spelling of a name is kept; blank names are dropped.
        database.Ecus.RemoveAll(ecu => ecu.EcuName.Length == 0 || !ecuNames.Add(ecu.EcuName));

        Dictionary<string, string> messageNames = new(StringComparer.OrdinalIgnoreCase);
        foreach (MessageModel message in database.Messages)
        {
            message.MessageName = message.MessageName.Trim();
            message.TransmitterEcu = message.TransmitterEcu.Trim();
            if (!messageNames.ContainsKey(message.MessageName))
            {
                messageNames[message.MessageName] = message.MessageName;
            }
        }

        foreach (SignalModel signal in database.Signals)
        {
            signal.SignalName = signal.SignalName.Trim();
            signal.MessageName = messageNames.TryGetValue(signal.MessageName.Trim(), out string? messageName) ? messageName : signal.MessageName.Trim();
            signal.ReceiverEcu = string.Join(",", signal.ReceiverEcu.Split([',', ' '])
                .Select(static receiver => receiver.Trim())
                .Where(static receiver => receiver.Length > 0)
                .Distinct(StringComparer.OrdinalIgnoreCase));
        }
    }
}
