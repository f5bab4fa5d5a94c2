/*
 * Turns an NvM configuration into template placeholders and flags for the shared template
 * generator. Generate validates the config. BuildPlaceholders then makes one pass over the blocks,
 * writing an enum line, a ROM layout line and a RAM mirror line for each, plus a default-data line
 * for blocks whose default normalizes to at least one byte, while running ROM and RAM offsets
 * accumulate. BuildConditions scans the same blocks again to set the CRC, redundancy and
 * default-data flags.
 */
using System.ComponentModel;
using System.Globalization;
using System.Text;
using App.Localization;
using Configuration;
using PrivoTro.Models.Common;
using PrivoTro.Models.NvM;

namespace Generation;

internal sealed class NvMConfigGenerator : TemplateGeneratorBase
{
    /// <summary>
    /// One StringTable entry supplies the folder, category and display name alike.
    /// </summary>
    public override string TemplateFolderName => StringTable.nvmTemplateFolder();
    protected override string Category => StringTable.nvmTemplateFolder();
    protected override string ModuleDisplayName => StringTable.nvmTemplateFolder();

    /// <summary>
    /// The config is validated first, and that result goes to the base Generate along with both
    /// dictionaries.
    /// </summary>
    public GeneratedOutput Generate(NvMConfig config, string? templateRootOverride = null)
    {
        ArgumentNullException.ThrowIfNull(config, StringTable.generatorConfigRequired());
        ConfigValidation validation = config.Validate();
        return Generate(
            validation,
            BuildPlaceholders(config),
            BuildConditions(config),
            templateRootOverride);
    }

    private static Dictionary<string, string> BuildPlaceholders(NvMConfig config)
    {
        StringBuilder blockEnums = new();
        StringBuilder blockDefs = new();
        StringBuilder ramMirror = new();
        StringBuilder defaultRom = new();
        int romOffset = 0;
        int ramOffset = 0;
        // Block enum values follow list order but start at 1, so the first block gets 1 and the
        // second 2.
        ushort blockIndex = 1;
        foreach (NvMBlock block in config.Blocks)
        {
            string blockEnum = StringTable.nvBlockIdPrefix() +
                               ConfigNaming.ToIdentifierName(block.Name);
            // A negative length is treated as 0, so such a block advances neither offset and is
            // passed to ExpandToLength as 0.
            int length = Math.Max(0, block.Length);

            blockEnums.AppendLine(
                $"{StringTable.lineIndent()}{blockEnum,-24}{StringTable.enumAssign()}{blockIndex}{StringTable.unsignedSuffix()}");
            blockDefs.AppendLine(
                $"{StringTable.structOpen()}{blockEnum}{StringTable.hexOffsetSeparator()}" +
                $"{romOffset.ToString(StringTable.hexFormat())}{StringTable.unsignedSeparator()}" +
                $"{length}{StringTable.structClose()}");

            string defaultConst;
            // Only a default that normalizes to at least one byte produces a ROM line, built from
            // ExpandToLength with the block length. The RAM mirror entry then names it through a
            // symbol derived from the block enum; blocks without such a default get the C null
            // text instead.
            if (NvMDefaultValue.NormalizeForHeader(block.DefaultValue, out _).Count > 0)
            {
                byte[] bytes = NvMDefaultValue.ExpandToLength(block.DefaultValue, length);
                defaultRom.AppendLine(
                    $"{StringTable.defaultRomCommentPrefix()}{blockEnum}{StringTable.defaultRomCommentSeparator()}" +
                    $"{length}{StringTable.defaultRomCommentSuffix()}{FormatHexBytes(bytes)}{StringTable.defaultRomLineEnd()}");
                defaultConst = StringTable.nvRamMirrorSymbolPrefix() + blockEnum;
            }
            else
            {
                defaultConst = StringTable.cNull();
            }

            string accessMode = block.BlockType == NvMBlockType.Native
                ? StringTable.nvNativeMode()
                : StringTable.nvMirrorMode();
            string managementMode = block.BlockManagement == NvMBlockManagement.Redundant
                ? StringTable.nvRedundantMode()
                : StringTable.nvDatasetMode();
            // Priority, retries and device index are clamped into 0..255, so 300 becomes 255 and
            // -1 becomes 0.
            int priority = Math.Clamp(block.Priority, 0, 255);
            int writeRetries = Math.Clamp(block.WriteRetries, 0, 255);
            // A RAM mirror size of zero or less falls back to the block length.
            int ramMirrorSize = block.RamMirrorSize > 0 ? block.RamMirrorSize : length;
            int deviceIndex = Math.Clamp(block.DeviceIndex, 0, 255);

            ramMirror.AppendLine(
                $"{StringTable.structOpen()}{blockEnum}{StringTable.hexOffsetSeparator()}" +
                $"{ramOffset.ToString(StringTable.hexFormat())}{StringTable.unsignedSeparator()}" +
                $"{length}{StringTable.unsignedSeparator()}{accessMode}{StringTable.listSeparator()}" +
                $"{managementMode}{StringTable.listSeparator()}{ToCBool(block.CrcEnabled)}{StringTable.listSeparator()}" +
                $"{ToCBool(block.ReadAllEnabled)}{StringTable.listSeparator()}" +
                $"{ToCBool(block.WriteAllEnabled)}{StringTable.listSeparator()}{defaultConst}{StringTable.listSeparator()}" +
                $"{priority}{StringTable.unsignedSeparator()}{writeRetries}{StringTable.unsignedSeparator()}" +
                $"{ToCBool(block.ImmediateWrite)}{StringTable.listSeparator()}{ramMirrorSize}" +
                $"{StringTable.unsignedSeparator()}{deviceIndex}{StringTable.structClose()}");

            // Offsets move forward only after both entries are written, so each entry gets its own
            // block's start offset. Example: with lengths 8 and 4, where the first block is
            // redundant, ROM offsets are 0x0 and 0x8, RAM offsets 0x0 and 0x10, and the RAM size is
            // 16 + 4 = 20.
            romOffset += length;
            ramOffset += length * (block.BlockManagement == NvMBlockManagement.Redundant ? 2 : 1);
            blockIndex++;
        }

        // The RAM size is the final RAM offset, so redundant blocks count twice. When no block has
        // a default, the default ROM placeholder gets a fixed StringTable text instead of an empty
        // string.
        return new Dictionary<string, string>(StringComparer.Ordinal)
        {
            [StringTable.tokenNvBlockCount()] = config.Blocks.Count.ToString(CultureInfo.InvariantCulture),
            [StringTable.tokenNvRamSize()] = ramOffset.ToString(CultureInfo.InvariantCulture),
            [StringTable.tokenNvmBlockEnums()] = blockEnums.ToString().TrimEnd('\r', '\n'),
            [StringTable.tokenNvmBlockDefinitions()] = blockDefs.ToString().TrimEnd('\r', '\n'),
            [StringTable.tokenNvmRamMirrorDefinitions()] = ramMirror.ToString()
                .TrimEnd('\r', '\n'),
            [StringTable.tokenNvmDefaultRom()] = defaultRom.Length > 0
                ? defaultRom.ToString().TrimEnd('\r', '\n')
                : StringTable.nvNoDefaultValueBlocks()
        };
    }

    /// <summary>
    /// The defaults flag uses the same NormalizeForHeader test as the placeholder loop, so it is
    /// true when at least one default ROM line was written.
    /// </summary>
    private static Dictionary<string, bool> BuildConditions(NvMConfig config)
    {
        bool crc = config.Blocks.Any(block => block.CrcEnabled);
        bool redundant = config.Blocks.Any(block => block.BlockManagement == NvMBlockManagement.Redundant);
        bool defaults = config.Blocks.Any(block =>
            NvMDefaultValue.NormalizeForHeader(block.DefaultValue, out _).Count > 0);
        return new Dictionary<string, bool>(StringComparer.Ordinal)
        {
            [StringTable.tokenNvCrcEnabled()] = crc,
            [StringTable.tokenNvRedundantEnabled()] = redundant,
            [StringTable.tokenNvDefaultRomEnabled()] = defaults
        };
    }

    /// <summary>
    /// Maps a model flag to the StringTable's C true or false text.
    /// </summary>
    private static string ToCBool(bool value)
    {
        return value ? StringTable.cTrue() : StringTable.cFalse();
    }

    private static string FormatHexBytes(IReadOnlyList<byte> bytes)
    {
        // Each byte becomes the hex prefix, the byte in the StringTable hex format and the
        // unsigned suffix, and the results are joined with the list separator; an empty list gives
        // an empty string.
        return string.Join(StringTable.listSeparator(), bytes.Select(b =>
            StringTable.cOpenHex() + b.ToString(StringTable.hexFormat(), CultureInfo.InvariantCulture) +
            StringTable.unsignedSuffix()));
    }
}
