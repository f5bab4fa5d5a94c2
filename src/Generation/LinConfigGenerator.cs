/*
 * Turns a LIN network model into template placeholder text and on/off flags for the shared
 * template generator. Generate validates the network. BuildPlaceholders then walks the frames, the
 * signals and the schedule tables in that order, appending one enum line and one definition line
 * per item into StringBuilders. BuildConditions derives its flags from the local role and the list
 * counts. Frames are indexed first because signals and schedule entries look up their frame's enum
 * name through that index.
 */
using System.ComponentModel;
using System.Globalization;
using System.Text;
using App.Localization;
using Configuration;
using PrivoTro.Models.Common;
using PrivoTro.Models.Lin;

namespace Generation;

internal sealed class LinConfigGenerator : TemplateGeneratorBase
{
    /// <summary>
    /// All three names come from the same StringTable entry, so the template folder, category and
    /// display name are identical.
    /// </summary>
    public override string TemplateFolderName => StringTable.linTemplateFolder();
    protected override string Category => StringTable.linTemplateFolder();
    protected override string ModuleDisplayName => StringTable.linTemplateFolder();

    /// <summary>
    /// Validation runs before any placeholder is built, and its result is handed to the base
    /// Generate together with both dictionaries and the optional template root.
    /// </summary>
    public GeneratedOutput Generate(LinNetwork network, string? templateRootOverride = null)
    {
        ArgumentNullException.ThrowIfNull(network, StringTable.generatorNetworkRequired());
        ConfigValidation validation = network.Validate();
        return Generate(
            validation,
            BuildPlaceholders(network),
            BuildConditions(network),
            templateRootOverride);
    }

    /// <summary>
    /// Builds the LIN protected identifier: the low six bits are the frame ID, bit 6 is the parity
    /// ID0^ID1^ID2^ID4 and bit 7 is the inverted parity of ID1^ID3^ID4^ID5. Higher bits of rawId
    /// are dropped, so 0x41 gives the same result as 0x01. Example: 0x01 has only ID0 set, so P0 =
    /// 1 and P1 = 1 - 0 = 1, giving 0x01 | 0x40 | 0x80 = 0xC1, while 0x3C gives P0 = 0 and P1 = 0
    /// and stays 0x3C.
    /// </summary>
    public static byte ProtectedId(int rawId)
    {
        int bits = rawId & 0x3F;
        int[] idBits = new int[6];
        for (int i = 0; i < 6; i++)
        {
            idBits[i] = (bits >> i) & 1;
        }

        int p0 = idBits[0] ^ idBits[1] ^ idBits[2] ^ idBits[4];
        int p1 = 1 - (idBits[1] ^ idBits[3] ^ idBits[4] ^ idBits[5]);
        return (byte)(bits | (p0 << 6) | (p1 << 7));
    }

    private static Dictionary<string, string> BuildPlaceholders(LinNetwork network)
    {
        // Maps each frame's trimmed name to its list position, ignoring case, so lookups tolerate
        // spacing and case differences; when two frames share a name, the later position wins.
        Dictionary<string, int> frameIndex = new(StringComparer.OrdinalIgnoreCase);
        StringBuilder frameEnums = new();
        StringBuilder frameDefs = new();
        // A null master name becomes empty, so a frame whose publisher trims to empty counts as
        // the master's, but a frame with a null publisher does not.
        string masterNodeName = network.MasterNodeName?.Trim() ?? string.Empty;

        int index = 0;
        foreach (LinFrame frame in network.Frames)
        {
            string frameEnum = StringTable.linFrameIdPrefix() + ConfigNaming.ToIdentifierName(frame.Name);
            frameIndex[frame.Name?.Trim() ?? string.Empty] = index;

            byte protectedFrameId = ProtectedId(frame.FrameId);
            string checksum = frame.Checksum == LinChecksumType.Enhanced
                ? StringTable.linChecksumEnhanced()
                : StringTable.linChecksumClassic();
            bool isMasterPublisher = string.Equals(
                frame.Publisher?.Trim(),
                masterNodeName,
                StringComparison.OrdinalIgnoreCase);
            string publisher = isMasterPublisher
                ? StringTable.linPublisherMaster()
                : StringTable.linPublisherExternal();

            // The -28 alignment pads the enum name to 28 characters so the assignments line up;
            // longer names are written whole. Values are the frame's 0-based position in Frames.
            frameEnums.AppendLine(
                $"{StringTable.lineIndent()}{frameEnum,-28}{StringTable.enumAssign()}{index}{StringTable.unsignedSuffix()}");
            frameDefs.AppendLine(
                $"{StringTable.linFrameDefinitionOpen()}{frame.FrameId.ToString(StringTable.hexFormat())}" +
                $"{StringTable.linProtectedIdSeparator()}{protectedFrameId.ToString(StringTable.hexFormat())}" +
                $"{StringTable.unsignedSeparator()}{frame.LengthBytes}{StringTable.unsignedSeparator()}" +
                $"{checksum}{StringTable.listSeparator()}{publisher}{StringTable.nameSeparator()}" +
                $"{frame.Name}{StringTable.nameClose()}");

            index++;
        }

        StringBuilder signalEnums = new();
        StringBuilder signalDefs = new();

        for (int i = 0; i < network.Signals.Count; i++)
        {
            LinSignal signal = network.Signals[i];
            string signalEnum = StringTable.linSignalIdPrefix() + ConfigNaming.ToIdentifierName(signal.Name);
            // The owner enum is rebuilt from the frame list's own Name rather than the signal's
            // spelling, so " engine " still yields the frame's identifier; the signal's FrameName
            // is used only when no frame exists at that position or its Name is null.
            frameIndex.TryGetValue(signal.FrameName?.Trim() ?? string.Empty, out int ownerFrame);
            string ownerFrameEnum = StringTable.linFrameIdPrefix() +
                                    ConfigNaming.ToIdentifierName(network.Frames.ElementAtOrDefault(ownerFrame)?.Name ?? signal.FrameName);

            signalEnums.AppendLine(
                $"{StringTable.lineIndent()}{signalEnum,-28}{StringTable.enumAssign()}{i}{StringTable.unsignedSuffix()}");
            signalDefs.AppendLine(
                $"{StringTable.structOpen()}{ownerFrameEnum}{StringTable.listSeparator()}{signal.Offset}" +
                $"{StringTable.unsignedSeparator()}{signal.SizeBits}{StringTable.unsignedSeparator()}" +
                $"{signal.InitValue}{StringTable.unsignedNameSeparator()}{signal.Name}{StringTable.nameClose()}");
        }

        StringBuilder tableEnums = new();
        StringBuilder tableDefs = new();
        StringBuilder entryDefs = new();

        for (int i = 0; i < network.ScheduleTables.Count; i++)
        {
            LinScheduleTable table = network.ScheduleTables[i];
            string safeName = ConfigNaming.ToIdentifierName(table.Name);
            string tableEnum = StringTable.linScheduleTableIdPrefix() + safeName;
            string entriesSymbol = StringTable.linScheduleEntriesSymbolPrefix() + safeName + StringTable.linScheduleEntriesSymbolSuffix();

            tableEnums.AppendLine(
                $"{StringTable.lineIndent()}{tableEnum,-28}{StringTable.enumAssign()}{i}{StringTable.unsignedSuffix()}");

            // A table without entries gets a one-line empty initializer and a definition built
            // from the empty-table fragments, with no count taken from the list.
            if (table.Entries.Count == 0)
            {
                entryDefs.AppendLine(
                    $"{StringTable.linScheduleEntriesDeclaration()}{entriesSymbol}{StringTable.linEmptyScheduleEntriesInitializer()}");
                tableDefs.AppendLine(
                    $"{StringTable.structOpen()}{entriesSymbol}{StringTable.linEmptyTableCountSeparator()}" +
                    $"{table.Name}{StringTable.linEmptyTableLineEnd()}");
            }
            else
            {
                entryDefs.AppendLine(
                    $"{StringTable.linScheduleEntriesDeclaration()}{entriesSymbol}{StringTable.linScheduleEntriesOpen()}");

                foreach (LinScheduleEntry entry in table.Entries)
                {
                    frameIndex.TryGetValue(entry.FrameName?.Trim() ?? string.Empty, out int entryFrame);
                    string entryFrameEnum = StringTable.linFrameIdPrefix() +
                                            ConfigNaming.ToIdentifierName(network.Frames.ElementAtOrDefault(entryFrame)?.Name ?? entry.FrameName);
                    // Delays are rounded half away from zero, so 2.5 becomes 3 and 2.4 becomes 2.
                    int delayTicks = (int)Math.Round(entry.DelayMs, MidpointRounding.AwayFromZero);
                    entryDefs.AppendLine(
                        $"{StringTable.structOpen()}{entryFrameEnum}{StringTable.listSeparator()}{delayTicks}{StringTable.structClose()}");
                }

                // Closes the entry array declared before the loop; the empty branch writes its
                // whole declaration in one line and needs no closing.
                entryDefs.AppendLine(StringTable.linCloseBracesSemicolon());
                tableDefs.AppendLine(
                    $"{StringTable.structOpen()}{entriesSymbol}{StringTable.listSeparator()}{table.Entries.Count}" +
                    $"{StringTable.unsignedNameSeparator()}{table.Name}{StringTable.nameClose()}");
            }
        }

        // Keys compare case-sensitively. TrimEnd drops the newline left by each list's last
        // AppendLine, so the template decides what follows a block, and an empty list yields an
        // empty string. Numbers use the invariant culture so their digits never depend on the
        // machine's locale, and the time base rounds like the delays: 4.5 becomes 5.
        return new Dictionary<string, string>(StringComparer.Ordinal)
        {
            [StringTable.tokenLinProtocolVersion()] = network.ProtocolVersion,
            [StringTable.tokenLinSpeed()] = network.Speed.ToString(CultureInfo.InvariantCulture),
            [StringTable.tokenLinLocalNodeRole()] = network.LocalNodeRole == LinNodeRole.Master
                ? StringTable.linRoleMasterMacro()
                : StringTable.linRoleSlaveMacro(),
            [StringTable.tokenLinTimeBaseMs()] = ((int)Math.Round(network.TimeBaseMs, MidpointRounding.AwayFromZero))
                .ToString(CultureInfo.InvariantCulture),
            [StringTable.tokenLinMasterNodeName()] = masterNodeName,
            [StringTable.tokenLinFrameCount()] = network.Frames.Count.ToString(CultureInfo.InvariantCulture),
            [StringTable.tokenLinSignalCount()] = network.Signals.Count.ToString(CultureInfo.InvariantCulture),
            [StringTable.tokenLinScheduleTableCount()] = network.ScheduleTables.Count.ToString(CultureInfo.InvariantCulture),
            [StringTable.tokenLinFrameEnums()] = frameEnums.ToString().TrimEnd('\r', '\n'),
            [StringTable.tokenLinFrameDefinitions()] = frameDefs.ToString().TrimEnd('\r', '\n'),
            [StringTable.tokenLinSignalEnums()] = signalEnums.ToString().TrimEnd('\r', '\n'),
            [StringTable.tokenLinSignalDefinitions()] = signalDefs.ToString().TrimEnd('\r', '\n'),
            [StringTable.tokenLinScheduleTableEnums()] = tableEnums.ToString().TrimEnd('\r', '\n'),
            [StringTable.tokenLinScheduleTableDefinitions()] = tableDefs.ToString().TrimEnd('\r', '\n'),
            [StringTable.tokenLinScheduleEntryDefinitions()] = entryDefs.ToString().TrimEnd('\r', '\n')
        };
    }

    /// <summary>
    /// Flags are true for a master local role and for non-empty signal and schedule lists; an empty
    /// list turns its flag off while its enum placeholders are still present as empty strings.
    /// </summary>
    private static Dictionary<string, bool> BuildConditions(LinNetwork network)
    {
        return new Dictionary<string, bool>(StringComparer.Ordinal)
        {
            [StringTable.tokenLinIsMaster()] = network.LocalNodeRole == LinNodeRole.Master,
            [StringTable.tokenLinSignalsEnabled()] = network.Signals.Count > 0,
            [StringTable.tokenLinSchedulingEnabled()] = network.ScheduleTables.Count > 0
        };
    }
}
