using System.ComponentModel;
using PrivoTro.Models.Common;

namespace PrivoTro.Models.Nm;

public enum NmBusType
{
    Can,
    Lin,
    FlexRay
}

/// <summary>Behaviour on the "node ready" trigger, in the order of the NM page's combo box.</summary>
public enum NmNodeReady
{
    Immediate,
    Disabled,
    Manual
}

/// <summary>Shutdown behaviour, in the order of the NM page's combo box.</summary>
public enum NmShutdown
{
    ReadySleep,
    Immediate,
    Coordinated
}

/// <summary>One bus channel with its own NM instance.</summary>
public sealed class NmChannel
{
    public string Name { get; set; } = string.Empty;

    public int Id { get; set; }

    public NmBusType BusType { get; set; }

    public int NodeId { get; set; }

    public string VariableNode { get; set; } = string.Empty;

    public bool UsePn { get; set; }

    public bool WaitForBusSleep { get; set; }

    public bool SleepEnabled { get; set; } = true;

    public bool WakeupEnabled { get; set; } = true;

    public int PduId { get; set; }

    public int TxCycleMs { get; set; } = 100;

    public NmChannel Clone() => (NmChannel)MemberwiseClone();
}

/// <summary>The network management configuration: the channels and the NM behaviour and timers.</summary>
public sealed class NmConfig
{
    public BindingList<NmChannel> Channels { get; } = [];

    public bool WakeupHandlingEnabled { get; set; } = true;

    public NmNodeReady NodeReadyBehavior { get; set; }

    public NmShutdown ShutdownBehavior { get; set; }

    public int MessageTimeoutMs { get; set; } = 2000;

    public int RepeatMessageMs { get; set; } = 1500;

    public int WaitBusSleepMs { get; set; } = 2000;

    /// <summary>Seed configuration with one CAN channel.</summary>
    public static NmConfig CreateDefault() => new()
    {
        Channels =
        {
            new() { Name = "NmChannel_Can0", BusType = NmBusType.Can, NodeId = 1 },
        },
    };

    public NmConfig Clone()
    {
        NmConfig copy = new()
        {
            WakeupHandlingEnabled = WakeupHandlingEnabled,
            NodeReadyBehavior = NodeReadyBehavior,
            ShutdownBehavior = ShutdownBehavior,
            MessageTimeoutMs = MessageTimeoutMs,
            RepeatMessageMs = RepeatMessageMs,
            WaitBusSleepMs = WaitBusSleepMs,
        };
        foreach (NmChannel channel in Channels)
        {
            copy.Channels.Add(channel.Clone());
        }
        return copy;
    }

    public ConfigValidation Validate() => new NmConfigValidator().Validate(this);
}
