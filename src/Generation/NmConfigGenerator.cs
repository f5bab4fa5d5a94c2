/*
 * Turns an NM configuration into template placeholder text and boolean switches, then hands both,
 * with the validation result, to the base generator's Generate overload. BuildPlaceholders walks
 * the channels in list order. For each channel it writes an enum line numbered by position and a
 * struct initializer line holding bus, sleep and wakeup flags, node ID, PDU ID and cycle time.
 * Global timing and behaviour values become single placeholders. BuildConditions reads the same
 * config to set switches for wakeup handling and sleep coordination.
 */
using System.ComponentModel;
using System.Globalization;
using System.Text;
using App.Localization;
using Configuration;
using PrivoTro.Models.Common;
using PrivoTro.Models.Nm;

namespace Generation;

/// <summary>
/// Builds the network-management channel tables and the timing and behaviour macros.
/// </summary>
internal sealed class NmConfigGenerator : TemplateGeneratorBase
{
    public override string TemplateFolderName => StringTable.nmTemplateFolder();
    protected override string Category => StringTable.nmTemplateFolder();
    protected override string ModuleDisplayName => StringTable.nmTemplateFolder();

    /// <summary>
    /// A null config throws before validation. Otherwise validation and both dictionary builders
    /// run on the same object, and all three results go to the base overload together.
    /// </summary>
    public GeneratedOutput Generate(NmConfig config, string? templateRootOverride = null)
    {
        ArgumentNullException.ThrowIfNull(config, StringTable.generatorConfigRequired());
        ConfigValidation validation = config.Validate();
        return Generate(
            validation,
            BuildPlaceholders(config),
            BuildConditions(config),
            templateRootOverride);
    }

    private static Dictionary<string, string> BuildPlaceholders(NmConfig config)
    {
        StringBuilder channelEnums = new();
        StringBuilder channelDefs = new();
        // Each channel's enum value is its position in the list, starting at 0, so reordering
        // channels renumbers them.
        ushort index = 0;
        foreach (NmChannel channel in config.Channels)
        {
            string channelEnum = StringTable.nmChannelIdPrefix() +
                                 ConfigNaming.ToIdentifierName(channel.Name);
            // Bus types that are not listed map to the "none" bus instead of failing.
            string busEnum = channel.BusType switch
            {
                NmBusType.Can => StringTable.nmBusCan(),
                NmBusType.Lin => StringTable.nmBusLin(),
                _ => StringTable.nmBusNone()
            };

            // Node ID is clamped to one byte and PDU ID to 16 bits; a negative cycle time becomes
            // 0.
            int nodeId = Math.Clamp(channel.NodeId, 0, 0xFF);
            int pduId = Math.Clamp(channel.PduId, 0, 0xFFFF);
            // Example: NodeId 300 becomes 255, PduId -5 becomes 0 and TxCycleMs -10 becomes 0;
            // values already in range pass unchanged.
            int txCycleMs = Math.Max(0, channel.TxCycleMs);

            // The -24 alignment pads the enum name to 24 characters so the assignments line up;
            // longer names are written in full, not cut.
            channelEnums.AppendLine(
                $"{StringTable.lineIndent()}{channelEnum,-24}{StringTable.enumAssign()}{index}{StringTable.unsignedSuffix()}");
            // The definition line reuses the channel's enum name as its first field. The fields
            // follow a fixed order: channel, bus, sleep flag, wakeup flag, node ID, PDU ID, cycle
            // time.
            channelDefs.AppendLine(
                $"{StringTable.structOpen()}{channelEnum}{StringTable.listSeparator()}{busEnum}{StringTable.listSeparator()}" +
                $"{ToCBool(channel.SleepEnabled)}{StringTable.listSeparator()}" +
                $"{ToCBool(channel.WakeupEnabled)}{StringTable.listSeparator()}{nodeId}{StringTable.unsignedSeparator()}" +
                $"{pduId}{StringTable.unsignedSeparator()}{txCycleMs}{StringTable.structClose()}");
            index++;
        }

        // Trailing line breaks are trimmed so the template decides what follows each block. Only
        // the repeat-message and wait-bus-sleep times are floored at 0; the message timeout is
        // written as given.
        return new Dictionary<string, string>(StringComparer.Ordinal)
        {
            [StringTable.tokenNmChannelCount()] = config.Channels.Count.ToString(CultureInfo.InvariantCulture),
            [StringTable.tokenNmmChannelEnums()] = channelEnums.ToString().TrimEnd('\r', '\n'),
            [StringTable.tokenNmmChannelDefinitions()] = channelDefs.ToString().TrimEnd('\r', '\n'),
            [StringTable.tokenNmWakeupHandlingMode()] = config.WakeupHandlingEnabled
                ? StringTable.nmWakeupHandlingReceiveAssessment()
                : StringTable.nmWakeupHandlingIgnore(),
            [StringTable.tokenNmNodeReadyBehavior()] = ToMacro(config.NodeReadyBehavior),
            [StringTable.tokenNmShutdownBehavior()] = ToMacro(config.ShutdownBehavior),
            [StringTable.tokenNmMsgTimeout()] = config.MessageTimeoutMs.ToString(CultureInfo.InvariantCulture),
            [StringTable.tokenNmRepeatMsg()] = Math.Max(0, config.RepeatMessageMs)
                .ToString(CultureInfo.InvariantCulture),
            [StringTable.tokenNmWaitBusSleep()] = Math.Max(0, config.WaitBusSleepMs)
                .ToString(CultureInfo.InvariantCulture)
        };
    }

    private static Dictionary<string, bool> BuildConditions(NmConfig config)
    {
        // Sleep coordination is on when at least one channel has sleep enabled; with no channels
        // it is false.
        return new Dictionary<string, bool>(StringComparer.Ordinal)
        {
            [StringTable.tokenNmWakeupHandlingEnabled()] = config.WakeupHandlingEnabled,
            [StringTable.tokenNmSleepCoordinationEnabled()] = config.Channels.Any(channel => channel.SleepEnabled)
        };
    }

    /// <summary>
    /// Values that are not listed fall back to the disabled macro.
    /// </summary>
    private static string ToMacro(NmNodeReady value)
    {
        return value switch
        {
            NmNodeReady.Immediate => StringTable.nmNodeReadyImmediate(),
            NmNodeReady.Manual => StringTable.nmNodeReadyManual(),
            _ => StringTable.nmNodeReadyDisabled()
        };
    }

    /// <summary>
    /// Values that are not listed fall back to immediate shutdown.
    /// </summary>
    private static string ToMacro(NmShutdown value)
    {
        return value switch
        {
            NmShutdown.ReadySleep => StringTable.nmShutdownReadySleep(),
            NmShutdown.Coordinated => StringTable.nmShutdownCoordinated(),
            _ => StringTable.nmShutdownImmediate()
        };
    }

    private static string ToCBool(bool value)
    {
        // Gives the C spelling of a boolean, used for the sleep and wakeup flags in each channel
        // line.
        return value ? StringTable.cTrue() : StringTable.cFalse();
    }
}
