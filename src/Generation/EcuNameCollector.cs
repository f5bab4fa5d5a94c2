/*
 * Collects distinct ECU names from declared ECUs, message transmitters and signal receiver lists,
 * skipping blank entries. Names compare case-insensitively, so the first spelling seen wins, and
 * the list comes back sorted the same way. A null database yields an empty list.
 */
using Configuration;
using PrivoTro.Models;

namespace Generation;

internal sealed class EcuNameCollector : IEcuDiscovery
{
    public IReadOnlyList<string> DiscoverEcuNames(NetworkDatabase? database)
    {
        if (database is null)
        {
            return Array.Empty<string>();
        }

        HashSet<string> ecuNames = new(StringComparer.OrdinalIgnoreCase);

        foreach (EcuModel ecu in database.Ecus)
        {
            if (!string.IsNullOrWhiteSpace(ecu.EcuName))
            {
                ecuNames.Add(ecu.EcuName);
            }
        }

        foreach (string transmitter in database.Messages.Select(message => message.TransmitterEcu))
        {
            if (!string.IsNullOrWhiteSpace(transmitter))
            {
                ecuNames.Add(transmitter);
            }
        }

        foreach (string receiver in database.Signals.SelectMany(signal => SplitReceivers(signal)))
        {
            if (!string.IsNullOrWhiteSpace(receiver))
            {
                ecuNames.Add(receiver);
            }
        }

        return ecuNames.OrderBy(name => name, StringComparer.OrdinalIgnoreCase).ToList();
    }

    private static IEnumerable<string> SplitReceivers(SignalModel signal)
    {
        if (string.IsNullOrWhiteSpace(signal.ReceiverEcu))
        {
            yield break;
        }

        // Receiver lists may use commas and spaces together. For example, "A, B" splits into "A",
        // "" and "B", and the empty piece is dropped.
        foreach (string receiver in signal.ReceiverEcu.Split(new[] { ',', ' ' }).Select(item => item.Trim()).Where(item => item.Length > 0).ToArray())
        {
            yield return receiver;
        }
    }
}
