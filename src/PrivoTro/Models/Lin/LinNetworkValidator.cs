/*
 * Checks a LIN cluster configuration and gathers errors and warnings into one
 * ConfigValidationBuilder. Validate first checks the scalar bus settings, then runs separate
 * passes for nodes, frames, signals and schedule tables. The frame pass returns the set of trimmed
 * frame names, compared ignoring case. The signal and schedule passes need that set to resolve
 * frame references, so the frame pass must run before them. Unnamed items are shown as
 * C.NotConfigured in messages.
 */
using PrivoTro.Models.Common;

namespace PrivoTro.Models.Lin;

/// <summary>
/// Validates a <see cref="LinNetwork"/> — the master/slave cluster, its frames and signals, and
/// the schedule tables that drive them.
///
/// Errors describe configurations the LIN master would reject (no master node, duplicate frame
/// ids, a schedule entry naming an undefined frame, a signal running past the end of its frame,
/// a publisher that names no node); warnings flag settings that assemble but behave unexpectedly
/// (a bus speed above the transceiver ceiling, a node name that is not a C identifier, a missing
/// or empty schedule table).
/// </summary>
public sealed class LinNetworkValidator
{
    /// <summary>The highest unconditional LIN frame identifier.</summary>
    public const int MaxUnconditionalFrameId = 59;

    /// <summary>Upper bound on the physical bus rate, in bits/sec.</summary>
    public const int MaxSpeed = 20_000;

    /// <summary>Validates the LIN cluster configuration.</summary>
    public ConfigValidation Validate(LinNetwork config)
    {
        ArgumentNullException.ThrowIfNull(config);
        ConfigValidationBuilder builder = new();

        // A speed of zero or below is an error. A speed above MaxSpeed is only a warning: 19200
        // passes, 20001 warns.
        if (config.Speed <= 0)
        {
            builder.AddError(C.ValidateLinSpeed, C.ValidateLinSpeedMsg);
        }
        else if (config.Speed > MaxSpeed)
        {
            builder.AddWarning(C.ValidateLinSpeed, $"The bus speed {config.Speed} bit/s is above the {MaxSpeed} bit/s ceiling of a LIN transceiver.");
        }

        if (string.IsNullOrWhiteSpace(config.MasterNodeName))
        {
            builder.AddError(C.ValidateLinMaster, C.ValidateLinMasterMsg);
        }
        // The time base must be strictly positive, while a jitter of exactly zero is accepted.
        if (config.TimeBaseMs <= 0d)
        {
            builder.AddError(C.ValidateLinTimeBase, C.ValidateLinTimeBaseMsg);
        }
        if (config.JitterMs < 0d)
        {
            builder.AddError(C.ValidateLinJitter, C.ValidateLinJitterMsg);
        }
        ValidateNodes(config, builder);
        // The frame pass produces the name set that the next two passes look up. Calling them
        // earlier would make every signal and schedule entry fail its frame check.
        HashSet<string> frameNames = ValidateFrames(config, builder);
        ValidateSignals(config, frameNames, builder);
        ValidateScheduleTables(config, frameNames, builder);

        return builder.Build();
    }

    /// <summary>Validates the node path — names, one master, master named in <c>MasterNodeName</c>.</summary>
    private static void ValidateNodes(LinNetwork config, ConfigValidationBuilder builder)
    {
        // With no nodes at all, the method returns early and skips the master-count, node-name and
        // master-name checks, so only this one error appears.
        if (config.Nodes.Count == 0)
        {
            builder.AddError(C.ValidateLinNodes, C.ValidateLinNodesMsg);
            return;
        }
        // The count is based on each node's Role, not its name. Zero masters and more than one
        // master are both errors.
        int masters = config.Nodes.Count(r => r.Role == LinNodeRole.Master);
        if (masters == 0)
        {
            builder.AddError(C.ValidateLinNodes, C.ValidateLinNodesMasterMsg);
        }
        else if (masters > 1)
        {
            builder.AddError(C.ValidateLinNodes, $"The cluster has {masters} master nodes; a LIN cluster has exactly one master.");
        }

        // Names are trimmed and compared ignoring case, so " Master" and "master" are reported as
        // duplicates.
        HashSet<string> seen = new(StringComparer.OrdinalIgnoreCase);
        foreach (LinNode node in config.Nodes)
        {
            string display = string.IsNullOrWhiteSpace(node.Name) ? C.NotConfigured : node.Name.Trim();
            if (string.IsNullOrWhiteSpace(node.Name))
            {
                builder.AddError(C.ValidateLinNode, C.ValidateLinNodeNameMsg);
            }
            else if (!ConfigNaming.IsValidIdentifier(node.Name.Trim()))
            {
                builder.AddWarning(C.ValidateLinNode, '\'' + display + C.ValidateLinNodeNameFormat);
            }
            if (!seen.Add(display))
            {
                builder.AddError(C.ValidateLinNode, '\'' + display + C.ValidateLinNodeDuplicate);
            }
        }

        // The master name must match some node's trimmed name, ignoring case. The matched node's
        // Role is not checked here.
        if (!string.IsNullOrWhiteSpace(config.MasterNodeName) &&
            !config.Nodes.Any(r => string.Equals(r.Name?.Trim(), config.MasterNodeName.Trim(), StringComparison.OrdinalIgnoreCase)))
        {
            builder.AddError(C.ValidateLinMaster, C.ValidateLinMasterUnknownPrefix + config.MasterNodeName + C.ValidateLinMasterUnknownSuffix);
        }
    }

    /// <summary>
    /// Validates the frame set, returning the trimmed frame names so the signal and schedule-table
    /// passes can match against them.
    /// </summary>
    private static HashSet<string> ValidateFrames(LinNetwork config, ConfigValidationBuilder builder)
    {
        HashSet<string> names = new(StringComparer.OrdinalIgnoreCase);
        // An empty frame list returns an empty name set, so every signal and every schedule entry
        // later reports an unknown frame.
        if (config.Frames.Count == 0)
        {
            builder.AddError(C.ValidateLinFrames, C.ValidateLinFramesMsg);
            return names;
        }

        HashSet<int> ids = [];
        HashSet<string> cIds = new(StringComparer.Ordinal);
        foreach (LinFrame frame in config.Frames)
        {
            string display = string.IsNullOrWhiteSpace(frame.Name) ? C.NotConfigured : frame.Name.Trim();
            if (string.IsNullOrWhiteSpace(frame.Name))
            {
                builder.AddError(C.ValidateLinFrame, C.ValidateLinFrameNameMsg);
            }
            else
            {
                // Only named frames are added to the name and macro sets, so unnamed frames never
                // trigger duplicate errors with each other.
                if (!names.Add(display))
                {
                    builder.AddError(C.ValidateLinFrame, '\'' + display + C.ValidateLinFrameDuplicateSuffix);
                }
                // Two different frame names that convert to the same identifier would produce the
                // same macro. That collision is caught here with an exact comparison.
                string cid = C.ValidateLinFrameMacroPrefix + ConfigNaming.ToIdentifierName(frame.Name);
                if (!cIds.Add(cid))
                {
                    builder.AddError(C.ValidateLinFrame, C.ValidateLinFrameSameIdPrefix + display + C.ValidateLinFrameSameIdMiddle + cid + C.ValidateLinFrameSameIdSuffix);
                }
            }

            // Valid ids run from 0x00 to 0x3B. An out-of-range id such as 0x3C is reported here
            // and never added to the id set, so it cannot also raise a duplicate-id error.
            if (frame.FrameId is < 0 or > MaxUnconditionalFrameId)
            {
                builder.AddError(C.ValidateLinFrameId, $"Frame '{display}' frame id 0x{frame.FrameId:X2} is out of the 0x00..0x{MaxUnconditionalFrameId:X2} range this stage configures (the remaining ids are the slave-to-slave node diagnostic and auto-addressing frames).");
            }
            else if (!ids.Add(frame.FrameId))
            {
                builder.AddError(C.ValidateLinFrameId, $"Frame '{display}' frame id 0x{frame.FrameId:X2} is already used by another frame.");
            }
            if (frame.LengthBytes is < 1 or > 8)
            {
                builder.AddError(C.ValidateLinFrameLength, $"Frame '{display}' length {frame.LengthBytes} is outside 1..8 bytes.");
            }
            // An empty publisher is accepted. Otherwise the trimmed publisher must match a node
            // name, ignoring case.
            if (!string.IsNullOrWhiteSpace(frame.Publisher) &&
                !config.Nodes.Any(r => string.Equals(r.Name?.Trim(), frame.Publisher.Trim(), StringComparison.OrdinalIgnoreCase)))
            {
                builder.AddError(C.ValidateLinFramePublisher, $"Frame '{display}' publisher '{frame.Publisher}' names no configured node.");
            }
        }
        return names;
    }

    /// <summary>Flags signals without a name, duplicate names, an out-of-range size/offset, an unknown frame or a frame overflow.</summary>
    private static void ValidateSignals(LinNetwork config, HashSet<string> frameNames, ConfigValidationBuilder builder)
    {
        // Maps each trimmed frame name to its size in bits, for example an 8-byte frame to 64
        // bits. TryAdd keeps the first frame when names repeat, and a null name is stored under
        // the empty key. A frame with an invalid length, such as 0, maps to 0 bits, so any signal
        // placed in it overflows.
        Dictionary<string, int> frameBits = new(StringComparer.OrdinalIgnoreCase);
        foreach (LinFrame frame in config.Frames)
        {
            frameBits.TryAdd(frame.Name?.Trim() ?? string.Empty, frame.LengthBytes * 8);
        }
        HashSet<string> seen = new(StringComparer.OrdinalIgnoreCase);
        foreach (LinSignal signal in config.Signals)
        {
            string display = string.IsNullOrWhiteSpace(signal.Name) ? C.NotConfigured : signal.Name.Trim();
            if (string.IsNullOrWhiteSpace(signal.Name))
            {
                builder.AddError(C.ValidateLinSignal, C.ValidateLinSignalNameMsg);
            }
            else if (!seen.Add(display))
            {
                builder.AddError(C.ValidateLinSignal, '\'' + display + C.ValidateLinFrameDuplicateSuffix);
            }

            // The size must be between 1 and 64 bits inclusive.
            if (signal.SizeBits is < 1 or > 64)
            {
                builder.AddError(C.ValidateLinSignalSize, $"Signal '{display}' size {signal.SizeBits} is outside 1..64 bits.");
            }
            if (signal.Offset < 0)
            {
                builder.AddError(C.ValidateLinSignalOffset, $"Signal '{display}' offset is negative.");
            }
            // The overflow check runs only when the frame resolves and both size and offset are
            // valid, so one bad value yields a single error. For example, offset 60 with size 8 in
            // an 8-byte frame gives 68 > 64, which is an error. Offset 56 with size 8 ends exactly
            // at 64 and passes.
            if (string.IsNullOrWhiteSpace(signal.FrameName) || !frameNames.Contains(signal.FrameName.Trim()))
            {
                builder.AddError(C.ValidateLinSignalFrame, $"Signal '{display}' is not assigned to a configured frame ('{signal.FrameName}').");
            }
            else if (frameBits.TryGetValue(signal.FrameName.Trim(), out int bits) &&
                     signal.SizeBits is >= 1 and <= 64 && signal.Offset >= 0 && signal.Offset + signal.SizeBits > bits)
            {
                builder.AddError(C.ValidateLinSignalOffset, $"Signal '{display}' (offset {signal.Offset}, {signal.SizeBits}-bit) runs past frame '{signal.FrameName}' ({bits}-bit).");
            }
        }
    }

    /// <summary>
    /// Flags an empty schedule list, an unnamed/duplicate schedule table, an empty table, and an
    /// entry with an unknown frame or a non-positive delay.
    /// </summary>
    private static void ValidateScheduleTables(LinNetwork config, HashSet<string> frameNames, ConfigValidationBuilder builder)
    {
        // A missing schedule list is only a warning, and the per-table checks are skipped.
        if (config.ScheduleTables.Count == 0)
        {
            builder.AddWarning(C.ValidateLinSchedule, C.ValidateLinScheduleMsg);
            return;
        }

        HashSet<string> names = new(StringComparer.OrdinalIgnoreCase);
        foreach (LinScheduleTable table in config.ScheduleTables)
        {
            string display = string.IsNullOrWhiteSpace(table.Name) ? C.NotConfigured : table.Name.Trim();
            if (string.IsNullOrWhiteSpace(table.Name))
            {
                builder.AddError(C.ValidateLinScheduleTable, C.ValidateLinScheduleTableNameMsg);
            }
            else if (!names.Add(display))
            {
                builder.AddError(C.ValidateLinScheduleTable, $"Schedule table '{display}' is used more than once.");
            }
            // An empty table is only a warning. The entry loop below then simply does nothing.
            if (table.Entries.Count == 0)
            {
                builder.AddWarning(C.ValidateLinScheduleEntries, C.ValidateLinScheduleEntriesMsg1 + display + C.ValidateLinScheduleEntriesMsg2);
            }

            foreach (LinScheduleEntry entry in table.Entries)
            {
                // Each entry is checked independently, so one entry can report both an unknown
                // frame and a bad delay, both under the same category.
                if (string.IsNullOrWhiteSpace(entry.FrameName) || !frameNames.Contains(entry.FrameName.Trim()))
                {
                    builder.AddError(C.ValidateLinScheduleFrame, $"Schedule table '{display}' has an entry for a frame not in this cluster ('{entry.FrameName}').");
                }
                // The delay must be strictly positive; an entry with a delay of zero is an error.
                if (entry.DelayMs <= 0d)
                {
                    builder.AddError(C.ValidateLinScheduleFrame, $"Schedule table '{display}' has a non-positive delay for frame '{entry.FrameName}'.");
                }
            }
        }
    }
}
