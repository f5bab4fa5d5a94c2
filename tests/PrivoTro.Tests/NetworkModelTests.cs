/*
 * Builds a network one element past the free-version limits for messages and ECUs and checks that
 * the limit checks report the overruns. It then takes one message and one ECU out of generation
 * and checks that both counts fall back within limits, so counting follows IncludeInGeneration.
 * KeepSelectedMessages must return a copy without the excluded message or its signals, while the
 * source database keeps all of its signals.
 */
using PrivoTro.Models;

namespace PrivoTro.Tests;

public class NetworkModelTests
{
    [Fact]
    public void FreeVersionLimitsCountTheGenerationSelection()
    {
        int max = GenerationLimits.FreeVersionMaxMessages;
        NetworkDatabase db = new();
        // Using <= gives max + 1 messages, each with one 8-bit signal, and CAN IDs starting at 1.
        for (int i = 0; i <= max; i++)
        {
            db.Messages.Add(new MessageModel { MessageName = "M" + i, CanId = (uint)(i + 1), Dlc = 8 });
            db.Signals.Add(new SignalModel { SignalName = "S" + i, MessageName = "M" + i, BitLength = 8 });
        }
        for (int i = 0; i <= GenerationLimits.FreeVersionMaxNodes; i++)
            db.Ecus.Add(new EcuModel { EcuName = "E" + i });

        Assert.True(GenerationLimits.FreeVersion);
        Assert.True(FreeVersionPolicy.ExceedsNeuronLimit(DatabaseStatistics.CountNeurons(db), GenerationLimits.FreeVersion));
        Assert.True(FreeVersionPolicy.ExceedsNodeLimit(DatabaseStatistics.GetNodes(db).Count, GenerationLimits.FreeVersion));
        Assert.True(FreeVersionPolicy.alm(1, GenerationLimits.FreeVersionMaxScheduleTables + 1, GenerationLimits.FreeVersion));

        // Only the last message, "M" + max, is excluded, so max messages remain selected.
        db.Messages[max].IncludeInGeneration = false;
        db.Ecus[0].IncludeInGeneration = false;
        Assert.False(FreeVersionPolicy.ExceedsNeuronLimit(DatabaseStatistics.CountNeurons(db), GenerationLimits.FreeVersion));
        Assert.False(FreeVersionPolicy.ExceedsNodeLimit(DatabaseStatistics.GetNodes(db).Count, GenerationLimits.FreeVersion));

        NetworkDatabase filtered = DatabaseStatistics.KeepSelectedMessages(db);
        Assert.Equal(max, filtered.Messages.Count);
        Assert.DoesNotContain(filtered.Signals, s => s.MessageName == "M" + max);
        // The source still holds all max + 1 signals, so filtering worked on a copy.
        Assert.Equal(max + 1, db.Signals.Count);
    }
}
