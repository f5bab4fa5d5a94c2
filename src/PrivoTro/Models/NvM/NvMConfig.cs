using System.ComponentModel;
using PrivoTro.Models.Common;

namespace PrivoTro.Models.NvM;

/// <summary>How the block's RAM data is reached: natively or through a RAM mirror.</summary>
public enum NvMBlockType
{
    Native,
    Mirror
}

/// <summary>How the block is kept in non-volatile memory: as a dataset or twice, redundantly.</summary>
public enum NvMBlockManagement
{
    Dataset,
    Redundant
}

/// <summary>One non-volatile memory block.</summary>
public sealed class NvMBlock
{
    public string Name { get; set; } = string.Empty;

    public string ShortName { get; set; } = string.Empty;

    public NvMBlockType BlockType { get; set; }

    public NvMBlockManagement BlockManagement { get; set; }

    /// <summary>The block length in bytes.</summary>
    public int Length { get; set; } = 1;

    /// <summary>The default value as a list of bytes, e.g. "0x01 0x02"; empty for none.</summary>
    public string DefaultValue { get; set; } = string.Empty;

    public bool CrcEnabled { get; set; }

    public string CrcBlockName { get; set; } = string.Empty;

    public bool ReadAllEnabled { get; set; } = true;

    public bool WriteAllEnabled { get; set; } = true;

    public bool ImmediateWrite { get; set; }

    public int Priority { get; set; }

    public int WriteRetries { get; set; }

    /// <summary>The RAM mirror size in bytes; zero takes the block length.</summary>
    public int RamMirrorSize { get; set; }

    public int DeviceIndex { get; set; }

    public string RteWritePort { get; set; } = string.Empty;

    public bool EnableRestorePort { get; set; }

    public bool StaticBlockIDCheck { get; set; }

    public string NvProj { get; set; } = string.Empty;

    public bool UseDataSetSelection { get; set; }

    public string UserBufferRomName { get; set; } = string.Empty;

    public string Notes { get; set; } = string.Empty;

    public NvMBlock Clone() => (NvMBlock)MemberwiseClone();
}

/// <summary>The NvM configuration: the list of blocks the grid edits.</summary>
public sealed class NvMConfig
{
    public BindingList<NvMBlock> Blocks { get; } = [];

    /// <summary>
    /// Seed configuration with the redundant DEM memory block that DEM clear-persistence relies on.
    /// </summary>
    public static NvMConfig CreateDefault() => new()
    {
        Blocks =
        {
            new() { Name = "DemPrimaryMemory", BlockManagement = NvMBlockManagement.Redundant, Length = 64, CrcEnabled = true },
        },
    };

    public NvMConfig Clone()
    {
        NvMConfig copy = new();
        foreach (NvMBlock block in Blocks)
        {
            copy.Blocks.Add(block.Clone());
        }
        return copy;
    }

    public ConfigValidation Validate() => new NvMConfigValidator().Validate(this);
}
