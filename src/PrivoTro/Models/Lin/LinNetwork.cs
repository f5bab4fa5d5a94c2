using System.ComponentModel;
using PrivoTro.Models.Common;

namespace PrivoTro.Models.Lin;

/// <summary>The role of a node in a LIN cluster, in the order of the page's role combo box.</summary>
public enum LinNodeRole
{
    Master,
    Slave
}

public enum LinChecksumType
{
    Classic,
    Enhanced
}

public enum LinByteOrder
{
    LittleEndian
}

public sealed class LinNode
{
    public string Name { get; set; } = string.Empty;

    /// <summary>Slave by default, so a node added on the page does not make a second master.</summary>
    public LinNodeRole Role { get; set; } = LinNodeRole.Slave;
}

public sealed class LinFrame
{
    public string Name { get; set; } = string.Empty;

    public int FrameId { get; set; }

    public string Publisher { get; set; } = string.Empty;

    public int LengthBytes { get; set; }

    public LinChecksumType Checksum { get; set; }
}

public sealed class LinSignal
{
    public string Name { get; set; } = string.Empty;

    /// <summary>The frame that carries the signal, by name.</summary>
    public string FrameName { get; set; } = string.Empty;

    /// <summary>The signal's first bit in its frame.</summary>
    public int Offset { get; set; }

    public int SizeBits { get; set; }

    public uint InitValue { get; set; }

    public string Publisher { get; set; } = string.Empty;

    public LinByteOrder ByteOrder { get; set; }
}

public sealed class LinScheduleEntry
{
    public string FrameName { get; set; } = string.Empty;

    public double DelayMs { get; set; }
}

public sealed class LinScheduleTable
{
    public string Name { get; set; } = string.Empty;

    public BindingList<LinScheduleEntry> Entries { get; } = [];
}

/// <summary>
/// A LIN cluster: the general settings, its nodes, frames, signals and schedule tables. The lists
/// are get-only so grids stay bound to the same instances.
/// </summary>
public sealed class LinNetwork
{
    public string ProtocolVersion { get; set; } = "2.1";

    /// <summary>The bus speed in bit/s.</summary>
    public int Speed { get; set; } = 19200;

    public string MasterNodeName { get; set; } = string.Empty;

    public double TimeBaseMs { get; set; } = 5.0;

    public double JitterMs { get; set; } = 0.1;

    public LinNodeRole LocalNodeRole { get; set; } = LinNodeRole.Master;

    public BindingList<LinNode> Nodes { get; } = [];

    public BindingList<LinFrame> Frames { get; } = [];

    public BindingList<LinSignal> Signals { get; } = [];

    public BindingList<LinScheduleTable> ScheduleTables { get; } = [];

    /// <summary>The smallest valid cluster: a master node publishing one frame with one signal, scheduled once.</summary>
    public static LinNetwork CreateDefault()
    {
        LinNetwork network = new() { MasterNodeName = "Master" };
        network.Nodes.Add(new LinNode { Name = "Master", Role = LinNodeRole.Master });
        network.Frames.Add(new LinFrame { Name = "MasterFrame", FrameId = 0x10, Publisher = "Master", LengthBytes = 8, Checksum = LinChecksumType.Enhanced });
        network.Signals.Add(new LinSignal { Name = "MasterSignal", FrameName = "MasterFrame", SizeBits = 8, Publisher = "Master" });
        LinScheduleTable table = new() { Name = "NormalTable" };
        table.Entries.Add(new LinScheduleEntry { FrameName = "MasterFrame", DelayMs = 10.0 });
        network.ScheduleTables.Add(table);
        return network;
    }

    public ConfigValidation Validate() => new LinNetworkValidator().Validate(this);
}
