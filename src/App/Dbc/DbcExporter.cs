/*
 * Turns a NetworkDatabase into DBC text in one StringBuilder pass run by ExportDatabase, which
 * calls the private Append helpers in a fixed section order: header, node line, pre-frame lines,
 * message blocks, then comments, bus and type blocks, attributes, start values, value descriptions
 * and the preserved multiplexer, attribute, environment-variable and relation sections. Where the
 * model carries a DbcPreservation, its stored raw lines take the place of the generated section,
 * so imported text is written back as it was read. GetCanId is the single source of the numeric
 * identifier on every message-keyed line, so message blocks and the later attribute and comment
 * lines agree.
 */
using System.Globalization;
using System.Text;
using Configuration;
using PrivoTro;
using PrivoTro.Models;

namespace App.Dbc
{
    // Text form of the in-memory model.
    internal static class DbcExporter
    {
        public static string ExportDatabase(NetworkDatabase model, bool fullHeader = false)
        {
            // Reassigning model means every later read, DbcPreservation included, comes from what
            // ApplyDefaults returns, not from the argument.
            model = DefaultsApplier.ApplyDefaults(model);
            StringBuilder sb = new StringBuilder();
            DbcPreservation? preservation = model.DbcPreservation;
            // The preserved line ending is used by AppendRaw and AppendNamedValueTable, so
            // re-exported header, node, frame and value-table lines keep the endings they were
            // read with; helpers that call AppendLine end lines with Environment.NewLine instead.
            string newLine = preservation?.NewLine ?? Environment.NewLine;

            // Preserved header lines replace the generated default header; an empty list counts as
            // absent, so the default header is written.
            if (preservation?.HeaderLines is {Count: > 0})
            {
                foreach (string line in preservation.HeaderLines)
                    AppendRaw(sb, line, newLine);
            }
            else
                AppendDefaultHeader(sb, newLine);

            // A preserved node line that is null, empty or only whitespace counts as missing, and
            // the line is rebuilt from the ECUs.
            if (!string.IsNullOrWhiteSpace(preservation?.BuLine))
                AppendRaw(sb, preservation.BuLine, newLine);
            else
                AppendNodesLine(sb, model, newLine);

            // Raw pre-frame lines win, otherwise value tables are rebuilt from their parsed form,
            // and with neither nothing is written between the node line and the first message.
            if (preservation?.PreFrameLines is {Count: > 0})
            {
                foreach (string line in preservation.PreFrameLines)
                    AppendRaw(sb, line, newLine);
            }
            else if (preservation?.NamedValueTables is {Count: > 0})
            {
                foreach (DbcNamedValueTableEntry table in preservation.NamedValueTables)
                    AppendNamedValueTable(sb, table, newLine);
            }

            foreach (MessageModel m in model.Messages)
            {
                // A message with verbatim lines is written exactly as stored and skips
                // AppendMessage, so its signals are not regenerated from model.Signals.
                if (m.VerbatimFrameLines is {Count: > 0})
                {
                    foreach (string line in m.VerbatimFrameLines)
                        AppendRaw(sb, line, newLine);
                    continue;
                }

                AppendMessage(sb, model, m, newLine);
            }

            // Preserved post-frame lines replace the whole tail: the early return skips comments,
            // the bus and type blocks, attributes, start values, value descriptions, value types
            // and every preserved section below.
            if (preservation is {HasPostFrameLines: true})
            {
                foreach (string line in preservation.PostFrameLines)
                    AppendRaw(sb, line, newLine);
                return sb.ToString();
            }

            AppendComments(sb, model);
            // CAN FD is assumed when the bus type contains "CAN FD" in any casing or when a single
            // message is flagged CAN FD; the flag only picks between alternate lines in the bus
            // block.
            bool isCanFd = model.Network.BusType.Contains("CAN FD", StringComparison.OrdinalIgnoreCase)
                           || model.Messages.Any(static m => m.IsCanFd);
            AppendBusUsedAndBaudratesComment(sb, isCanFd);
            AppendTypeTable(sb);
            sb.AppendLine(FormattableString.Invariant($"{Announce.SgNameLine}{EscapeDbcString(model.Network.NetworkName)}"));
            // Message attributes are written before any per-signal line, each group in model
            // order.
            foreach (MessageModel m in model.Messages)
                AppendMessageAttributes(sb, m);
            foreach (SignalModel s in model.Signals)
                AppendSignalStartValue(sb, model, s);
            // Only signals with at least one value-table entry get a value-description line.
            foreach (SignalModel s in model.Signals.Where(static s => s.ValueTable is {Count: > 0}))
                AppendValueDescriptions(sb, model, s);
            // Only value types 1 and 2 produce a line; AppendSignalValueType repeats the same
            // test.
            foreach (SignalModel s in model.Signals.Where(static s => s.ValueType is 1 or 2))
                AppendSignalValueType(sb, model, s);

            // The multiplexer-value, attribute-definition, default, environment-variable, group
            // and relation sections exist only in preserved data, so a model with no
            // DbcPreservation ends after the value-type lines.
            if (preservation is not null)
            {
                foreach (DbcSgMulValEntry entry in preservation.SgMulValEntries)
                    AppendSgMulVal(sb, entry);
                AppendAttributeDefsAndEnvVars(sb, model, newLine);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Appends the text followed by the chosen line ending, rather than calling AppendLine, so
        /// a preserved ending is kept.
        /// </summary>
        private static void AppendRaw(StringBuilder sb, string line, string newLine)
        {
            sb.Append(line);
            sb.Append(newLine);
        }

        /// <summary>
        /// Writes one message block: the message line, every signal whose MessageName equals this
        /// message's name ignoring case in model.Signals order, then a blank line separating
        /// blocks.
        /// </summary>
        private static void AppendMessage(StringBuilder sb, NetworkDatabase model, MessageModel m, string newLine)
        {
            // A blank transmitter is replaced by the DbcKnownValues placeholder so the line always
            // has a transmitter field.
            string transmitter = string.IsNullOrWhiteSpace(m.TransmitterEcu) ? DbcKnownValues.Vector__XXX : m.TransmitterEcu;
            uint can = GetCanId(m);
            AppendRaw(sb, string.Format(CultureInfo.InvariantCulture, Announce.MessageLineFormat,
                can, m.MessageName, m.Dlc, transmitter), newLine);
            // Because matching ignores case, two messages whose names differ only in case each
            // list the signals of both.
            foreach (SignalModel s in model.Signals.Where(s =>
                         s.MessageName.Equals(m.MessageName, StringComparison.OrdinalIgnoreCase)))
                AppendSignal(sb, s, newLine);

            AppendRaw(sb, string.Empty, newLine);
        }

        private static void AppendSignal(StringBuilder sb, SignalModel s, string newLine)
        {
            string mux = string.Empty;
            // Multiplexing field in priority order: a signal the helper reports as multiplexed
            // gets the multiplexor indicator even if Multiplexing is also set; else non-blank
            // Multiplexing gives the value format when MultiplexValue is set or the plain
            // multiplexed indicator; else the field is empty.
            if (SignalLayoutHelper.IsMultiplexedSignal(s))
                mux = Announce.MultiplexorIndicator;
            else if (!string.IsNullOrWhiteSpace(s.Multiplexing))
                mux = s.MultiplexValue.HasValue
                    ? string.Format(CultureInfo.InvariantCulture, Announce.MultiplexedValueFormat, s.MultiplexValue)
                    : Announce.MultiplexedIndicator;

            // Byte order collapses to two codes: the match code when ByteOrder equals
            // Announce.ByteOrderReference ignoring case, and the other code for any other text,
            // empty included.
            string byteOrder = s.ByteOrder.Equals(Announce.ByteOrderReference, StringComparison.OrdinalIgnoreCase)
                ? Announce.ByteOrderMatchCode
                : Announce.ByteOrderOtherCode;
            string sign = s.IsSigned ? "-" : Announce.UnsignedCode;
            string receiver = string.IsNullOrWhiteSpace(s.ReceiverEcu) ? DbcKnownValues.Vector__XXX : s.ReceiverEcu;
            // A null Minimum or Maximum is written as 0 through GetValueOrDefault, so a signal
            // with no stored range exports as range 0 to 0.
            AppendRaw(sb, string.Format(CultureInfo.InvariantCulture, Announce.SignalLineFormat,
                s.SignalName, mux, s.StartBit, s.BitLength, byteOrder, sign,
                FormatNumber(s.Factor), FormatNumber(s.Offset),
                FormatNumber(s.Minimum.GetValueOrDefault()), FormatNumber(s.Maximum.GetValueOrDefault()),
                s.Unit, receiver), newLine);
        }

        /// <summary>
        /// Writes one value-table line with choices in ascending key order whatever the dictionary
        /// order, e.g. keys {2, 0} write 0 first; each label is escaped and closed with a double
        /// quote, and the line ends with a semicolon and the preserved line ending.
        /// </summary>
        private static void AppendNamedValueTable(StringBuilder sb, DbcNamedValueTableEntry entry, string newLine)
        {
            sb.Append(Announce.ValueTable);
            sb.Append(entry.Name);
            foreach (KeyValuePair<int, string> pair in entry.Choices.OrderBy(static kv => kv.Key))
            {
                sb.Append(' ');
                sb.Append(pair.Key.ToString(CultureInfo.InvariantCulture));
                sb.Append(Announce.SpcQ);
                sb.Append(EscapeDbcString(pair.Value));
                sb.Append('"');
            }

            sb.Append(';');
            sb.Append(newLine);
        }

        /// <summary>
        /// Relation definitions use the relation prefix and RelationKind and never write a numeric
        /// range; other definitions use the TargetKind prefix, or the BoMB prefix when TargetKind
        /// is blank.
        /// </summary>
        private static void AppendAttributeDefinitionEntry(StringBuilder sb, DbcAttributeDefinitionEntry entry)
        {
            if (entry.IsRelation)
            {
                sb.Append(Announce.RelationAttributeDefinition);
                sb.Append(entry.RelationKind);
                sb.Append(Announce.AttributeDefinitionKeyword);
                sb.Append(EscapeDbcString(entry.Name));
                sb.Append(Announce.QuotedSemicolon);
                sb.Append(entry.TypeName);
                // The ENUM test is ordinal and case-sensitive, and an ENUM with no labels writes
                // only the type name before the terminator.
                if (string.Equals(entry.TypeName, "ENUM", StringComparison.Ordinal) && entry.EnumLabels.Count > 0)
                {
                    sb.Append(' ');
                    sb.Append(string.Join(Announce.CommaSeparator,
                        entry.EnumLabels.Select(static l => Announce.StringesC + EscapeDbcString(l) +
                                                            Announce.StringesC)));
                }

                sb.AppendLine(Announce.Boms);
                return;
            }

            if (!string.IsNullOrWhiteSpace(entry.TargetKind))
            {
                sb.Append(Announce.AttributeDefinition);
                sb.Append(entry.TargetKind);
                sb.Append(Announce.AttributeDefinitionKeyword);
            }
            else
                sb.Append(Announce.AttributeDefinitionBoMB);

            sb.Append(EscapeDbcString(entry.Name));
            sb.Append(Announce.QuotedSemicolon);
            sb.Append(entry.TypeName);
            // In the non-relation branch a lowercase "enum" is not treated as ENUM and falls to
            // the range test.
            if (string.Equals(entry.TypeName, "ENUM", StringComparison.Ordinal) && entry.EnumLabels.Count > 0)
                sb.Append(' ' + string.Join(Announce.CommaSeparator,
                    entry.EnumLabels.Select(static l => Announce.StringesC + EscapeDbcString(l) +
                                                        Announce.StringesC)));
            else if (entry.Minimum is not null && entry.Maximum is not null)
                sb.Append(FormattableString.Invariant($" {entry.Minimum} {entry.Maximum}"));

            sb.AppendLine(Announce.Boms);
        }

        /// <summary>
        /// Integer text is written bare and anything else quoted and escaped: "42" stays 42, while
        /// "1.5" is quoted because int.TryParse with NumberStyles.Integer rejects it.
        /// </summary>
        private static string FormatAttributeDefaultValue(string value)
        {
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
                return Announce.StringesC + EscapeDbcString(value) + Announce.StringesC;

            return value;
        }

        /// <summary>
        /// Sorts the ids and collapses consecutive runs into start-end pairs, e.g. [5, 1, 2, 3, 7]
        /// gives "1-3, 5-5, 7-7"; a lone id is still written as a range, and no ids give an empty
        /// string.
        /// </summary>
        private static string FormatMultiplexerIds(IReadOnlyList<int> ids)
        {
            List<int> sorted = ids.OrderBy(static x => x).ToList();
            if (sorted.Count == 0)
                return string.Empty;

            List<string> parts = new List<string>();
            int start = sorted[0];
            int end = start;
            for (int i = 1; i < sorted.Count; i++)
            {
                // A run extends only when the next id is exactly one past the current end; any gap
                // closes it.
                if (sorted[i] == end + 1)
                    end = sorted[i];
                else
                {
                    parts.Add($"{start}-{end}");
                    start = sorted[i];
                    end = start;
                }
            }

            // The last run is closed here because the loop closes a run only when it meets a gap.
            parts.Add($"{start}-{end}");
            return string.Join(", ", parts);
        }

        /// <summary>
        /// Fixed header used when no preserved header lines exist; blank lines follow the first
        /// entry, the NewSymbolEntry group and the last entry.
        /// </summary>
        private static void AppendDefaultHeader(StringBuilder sb, string newLine)
        {
            AppendRaw(sb, Announce.GenMsgSendType, newLine);
            AppendRaw(sb, string.Empty, newLine);
            AppendRaw(sb, Announce.GenMsgCycleTime, newLine);
            AppendRaw(sb, Announce.GenMsgVfrFormats, newLine);
            AppendRaw(sb, Announce.GenMsgPropertyEvent, newLine);
            AppendRaw(sb, Announce.GenMsgPropertyPdu, newLine);
            AppendRaw(sb, Announce.GenMsgAutosarPduEthernetAddressMode, newLine);
            AppendRaw(sb, Announce.GenMsgAutosarPduEthernetIpv4AddressList, newLine);
            AppendRaw(sb, Announce.GenMsgAutosarPduEthernetPort, newLine);
            AppendRaw(sb, Announce.GenMsgAutosarPduHeaderLengthBit, newLine);
            AppendRaw(sb, Announce.GenMsgAutosarPduStartPortFromSource, newLine);
            AppendRaw(sb, Announce.GenMsgNmStationAddress, newLine);
            AppendRaw(sb, Announce.GenMsgCounterSourceDlc, newLine);
            AppendRaw(sb, Announce.GenMsgCounterStartBit, newLine);
            AppendRaw(sb, Announce.GenMsgCounterValue, newLine);
            AppendRaw(sb, Announce.GenMsgCountervalueHighOrderBitsOverflow, newLine);
            AppendRaw(sb, Announce.GenMsgCountervalueLowOrderBitsOverlap, newLine);
            AppendRaw(sb, Announce.GenMsgCryptoSuiteId, newLine);
            AppendRaw(sb, Announce.GenMsgCycleTimeFast, newLine);
            AppendRaw(sb, Announce.GenMsgCycleTimeFastStart, newLine);
            AppendRaw(sb, Announce.GenMsgDelayTime, newLine);
            AppendRaw(sb, Announce.GenMsgEventId, newLine);
            AppendRaw(sb, Announce.GenMsgFreshnessValueId, newLine);
            AppendRaw(sb, Announce.GenMsgFreshnessValueStartBit, newLine);
            AppendRaw(sb, Announce.GenMsgNmBaseAddress, newLine);
            AppendRaw(sb, Announce.NewSymbolEntry24, newLine);
            AppendRaw(sb, Announce.NewSymbolEntry25, newLine);
            AppendRaw(sb, Announce.NewSymbolEntry26, newLine);
            AppendRaw(sb, Announce.NewSymbolEntry27, newLine);
            AppendRaw(sb, Announce.NewSymbolEntry28, newLine);
            AppendRaw(sb, Announce.NewSymbolEntry29, newLine);
            AppendRaw(sb, string.Empty, newLine);
            AppendRaw(sb, Announce.GenSigPhysValSwitchOffset, newLine);
            AppendRaw(sb, string.Empty, newLine);
        }

        /// <summary>
        /// Two lines pick between alternates by the CAN FD flag, the rest are fixed, and a blank
        /// line closes the block.
        /// </summary>
        private static void AppendBusUsedAndBaudratesComment(StringBuilder sb, bool includeCanFdFlag)
        {
            if (includeCanFdFlag)
                sb.AppendLine(Announce.BsUsedCanFd);
            else
                sb.AppendLine(Announce.BsUsedNoCanFd);

            sb.AppendLine(Announce.BsUsed);
            sb.AppendLine(Announce.BaOverallArbitration);
            sb.AppendLine(Announce.BaOverallArbitrationFd);
            sb.AppendLine(Announce.BaOverallDataArbitration);
            sb.AppendLine(Announce.BaOverallDataArbitrationFd);
            sb.AppendLine(Announce.BaOverallConfiguredArbitration);
            if (includeCanFdFlag)
                sb.AppendLine(Announce.BaPadding);
            else
                sb.AppendLine(Announce.BaNoPadding);

            sb.AppendLine(Announce.BaOverallConfiguredDataArbitration);
            sb.AppendLine(Announce.BaBaudrateOn);
            sb.AppendLine();
        }

        /// <summary>
        /// Writes the same ten lines and a closing blank line for every model.
        /// </summary>
        private static void AppendTypeTable(StringBuilder sb)
        {
            sb.AppendLine(Announce.AttributeDefaultDbgFileName);
            sb.AppendLine(Announce.AttributeDefinitionDbgTrigger);
            sb.AppendLine(Announce.AttributeDefinitionDbgMaxFileLenKiloBytes);
            sb.AppendLine(Announce.AttributeDefinitionDbgMaxFileLenSeconds);
            sb.AppendLine(Announce.AttributeDefinitionDbgMinFileLenSeconds);
            sb.AppendLine(Announce.BaDbgFileName);
            sb.AppendLine(Announce.BaDbgTrigger);
            sb.AppendLine(Announce.BaDbgMaxFileLenKiloBytes);
            sb.AppendLine(Announce.BaDbgMaxFileLenSeconds);
            sb.AppendLine(Announce.BaDbgMinFileLenSeconds);
            sb.AppendLine();
        }

        private static void AppendMessageAttributes(StringBuilder sb, MessageModel m)
        {
            uint idVal = GetCanId(m);
            // Zero or negative cycle times write no cycle-time line, while send type and frame
            // format are written for every message.
            if (m.CycleTime > 0)
                sb.AppendLine(FormattableString.Invariant($"{Announce.GenMsgCycleTimeLine}{idVal} {m.CycleTime};"));

            sb.AppendLine(FormattableString.Invariant($"{Announce.GenMsgSendTypeLine}{idVal} {GetSendTypeIndex(m)};"));
            sb.AppendLine(FormattableString.Invariant($"{Announce.GenMsgVfrFormatLine}{idVal} {GetVFrameFormatValue(m)};"));
        }

        private static void AppendSignalStartValue(StringBuilder sb, NetworkDatabase model, SignalModel s)
        {
            // A signal whose MessageName matches no message is skipped because its line needs the
            // message id; the first match ignoring case wins.
            MessageModel? msg = model.Messages.FirstOrDefault(m =>
                m.MessageName.Equals(s.MessageName, StringComparison.OrdinalIgnoreCase));
            if (msg is null)
                return;

            uint can = GetCanId(msg);
            // A zero initial value writes nothing; others are rounded away from zero, so 2.5 gives
            // 3 and -2.5 gives -3, while 0.4 passes the test and is written as 0.
            if (s.InitialValue != 0)
            {
                long startValue = (long) Math.Round(s.InitialValue, MidpointRounding.AwayFromZero);
                sb.AppendLine(FormattableString.Invariant($"{Announce.CmtAbloBoSigSt}{can} {s.SignalName} {startValue};"));
            }
        }

        private static void AppendValueDescriptions(StringBuilder sb, NetworkDatabase model, SignalModel s)
        {
            MessageModel? msg = model.Messages.FirstOrDefault(m =>
                m.MessageName.Equals(s.MessageName, StringComparison.OrdinalIgnoreCase));
            if (msg is null || s.ValueTable is null)
                return;

            uint can = GetCanId(msg);
            sb.Append(Announce.ValueTableCommentPrefix);
            sb.Append(can.ToString(CultureInfo.InvariantCulture));
            sb.Append(' ');
            sb.Append(s.SignalName);
            sb.Append(' ');
            // Pairs go out in ascending key order, and a null label is written as an empty string.
            foreach (KeyValuePair<int, string> pair in s.ValueTable.OrderBy(static kv => kv.Key))
            {
                sb.Append(pair.Key.ToString(CultureInfo.InvariantCulture));
                sb.Append(Announce.SpcQ);
                sb.Append(EscapeDbcString(pair.Value ?? string.Empty));
                sb.Append(Announce.QuotedSemicolon);
            }

            sb.AppendLine(Announce.ValCloseQuoteSemi);
        }

        private static void AppendSignalValueType(StringBuilder sb, NetworkDatabase model, SignalModel s)
        {
            MessageModel? msg = model.Messages.FirstOrDefault(m =>
                m.MessageName.Equals(s.MessageName, StringComparison.OrdinalIgnoreCase));
            if (msg is null)
                return;
            // Repeats the caller's filter so the method does not depend on it.
            if (s.ValueType is not (1 or 2))
                return;

            uint can = GetCanId(msg);
            sb.AppendLine(FormattableString.Invariant($"{Announce.RawMsgValueTypeKeyword}{can} {s.SignalName} {s.ValueType};"));
        }

        private static void AppendSgMulVal(StringBuilder sb, DbcSgMulValEntry entry)
        {
            // An entry with no multiplexer ids writes no line.
            if (entry.MultiplexerIds.Count == 0)
                return;

            string idSpec = FormatMultiplexerIds(entry.MultiplexerIds);
            sb.AppendLine(FormattableString.Invariant(
                $"{Announce.SigMulValKeyword}{entry.RawMessageId} {entry.SignalName} {entry.MultiplexerSignal} {idSpec};"));
        }

        /// <summary>
        /// Writes the preserved sections in a fixed order: attribute definitions, defaults,
        /// relation defaults, environment variables with their comments, signal groups, then
        /// relation attribute values.
        /// </summary>
        private static void AppendAttributeDefsAndEnvVars(StringBuilder sb, NetworkDatabase model, string newLine)
        {
            DbcPreservation? preservation = model.DbcPreservation;
            if (preservation is null)
                return;

            foreach (DbcAttributeDefinitionEntry entry in preservation.AttributeDefinitions)
                AppendAttributeDefinitionEntry(sb, entry);

            foreach (KeyValuePair<string, string> kv in preservation.AttributeDefaults)
            {
                // A default that parses as an integer is written bare with the integer prefix,
                // e.g. "10"; any other value such as "abc" is escaped and quoted with the string
                // prefix.
                if (int.TryParse(kv.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
                    sb.AppendLine(FormattableString.Invariant(
                        $"{Announce.AttributeDefaultBoMB}{EscapeDbcString(kv.Key)}{Announce.CommaSeparator}{n};"));
                else
                    sb.AppendLine(FormattableString.Invariant(
                        $"{Announce.AttributeDefaultValue}{EscapeDbcString(kv.Key)}{Announce.SpcQ}{EscapeDbcString(kv.Value)}\";"));
            }

            // Relation defaults follow the same integer-or-quoted rule with the relation prefixes.
            foreach (KeyValuePair<string, string> kv in preservation.RelationAttributeDefaults)
            {
                if (int.TryParse(kv.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
                    sb.AppendLine(FormattableString.Invariant(
                        $"{Announce.AttributeDefaultRelation}{EscapeDbcString(kv.Key)}{Announce.CommaSeparator}{n};"));
                else
                    sb.AppendLine(FormattableString.Invariant(
                        $"{Announce.RelationAttributeDefaultValue}{EscapeDbcString(kv.Key)}{Announce.SpcQ}{EscapeDbcString(kv.Value)}\";"));
            }

            foreach (DbcEnvironmentVariableEntry ev in preservation.EnvironmentVariables)
            {
                // Minimum, maximum and initial value go through FormatNumber and the unit is
                // escaped; name, type, id, access type and node are written as stored.
                sb.AppendLine(
                    $"{Announce.EnvVarFormatPrefix}{ev.Name} {ev.EnvType} {FormatNumber(ev.Minimum)} " +
                    $"{FormatNumber(ev.Maximum)} {EscapeDbcString(ev.Unit)} {FormatNumber(ev.InitialValue)} " +
                    $"{ev.EnvId} {ev.AccessType} {ev.AccessNode}{Announce.EnvVarFormatSuffix}");
                // The comment line follows its variable and is written only for a non-blank
                // comment.
                if (!string.IsNullOrWhiteSpace(ev.Comment))
                    sb.AppendLine(FormattableString.Invariant(
                        $"{Announce.CmtAbloEnvVarEv}{ev.Name}{Announce.CommaSeparator}{EscapeDbcString(ev.Comment)}\";"));
            }

            foreach (DbcSignalGroupEntry group in preservation.SignalGroups)
            {
                // Signal names are joined with the SpcSemicolonSpc separator.
                string sigList = string.Join(Announce.SpcSemicolonSpc, group.SignalNames);
                sb.AppendLine(FormattableString.Invariant($"{Announce.SigGroupKeyword}{group.RawMessageId} {group.GroupName} {group.Repetitions} : {sigList};"));
            }

            foreach (DbcRelationAttributeEntry relation in preservation.RelationAttributes)
            {
                // Message relations carry node and message id; signal relations add the signal
                // name; both format the value through FormatAttributeDefaultValue.
                if (relation.IsMessageRelation)
                    sb.AppendLine(FormattableString.Invariant(
                        $"{Announce.RelationAttributeFormatPrefix}{EscapeDbcString(relation.AttributeName)}\" {relation.NodeName} {relation.RawMessageId} {FormatAttributeDefaultValue(relation.Value)}{Announce.Boms}"));
                else
                    sb.AppendLine(FormattableString.Invariant(
                        $"{Announce.RelationAttributeFormatSignalPrefix}{EscapeDbcString(relation.AttributeName)}\" {relation.NodeName} {relation.RawMessageId} {relation.SignalName} {FormatAttributeDefaultValue(relation.Value)}{Announce.Boms}"));
            }
        }

        private static void AppendNodesLine(StringBuilder sb, NetworkDatabase model, string newLine)
        {
            // Blank names are dropped and duplicates removed ignoring case, keeping the first
            // spelling: ["ECU1", "ecu1", ""] gives ECU1; if none remain, the placeholder is used
            // so the line is never empty.
            List<string> nodeNames = model.Ecus
                .Select(static e => e.EcuName)
                .Where(static n => !string.IsNullOrWhiteSpace(n))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (nodeNames.Count == 0)
                nodeNames.Add(DbcKnownValues.Vector__XXX);

            AppendRaw(sb, Announce.ECUs + string.Join(' ', nodeNames), newLine);
        }

        private static void AppendComments(StringBuilder sb, NetworkDatabase model)
        {
            // ECU, message and signal comments are written in that order, each only for a
            // non-blank description.
            foreach (EcuModel e in model.Ecus.Where(static e => !string.IsNullOrWhiteSpace(e.Description)))
                sb.AppendLine(FormattableString.Invariant($"{Announce.CmtAbloBUBu}{e.EcuName} \"{EscapeDbcString(e.Description)}\";"));

            foreach (MessageModel m in model.Messages.Where(static m => !string.IsNullOrWhiteSpace(m.Description)))
            {
                uint id = GetCanId(m);
                sb.AppendLine(FormattableString.Invariant($"{Announce.CmtAboBo}{id} \"{EscapeDbcString(m.Description)}\";"));
            }

            foreach (SignalModel signal in model.Signals.Where(static signal => !string.IsNullOrWhiteSpace(signal.Description)))
            {
                MessageModel? msg = model.Messages.FirstOrDefault(m =>
                    m.MessageName.Equals(signal.MessageName, StringComparison.OrdinalIgnoreCase));
                // A signal whose message is not found is left out because its comment is keyed by
                // the message id.
                if (msg is null)
                    continue;
                uint id = GetCanId(msg);
                sb.AppendLine(FormattableString.Invariant($"{Announce.CmtAbloBoSigM}{id} {signal.SignalName} \"{EscapeDbcString(signal.Description)}\";"));
            }

            // The trailing blank line is written even when no comment was.
            sb.AppendLine();
        }

        /// <summary>
        /// A stored raw id is returned unchanged whatever FrameFormat says; otherwise standard
        /// frames return CanId and extended frames set bit 31, e.g. 0x18FF0001 becomes 0x98FF0001.
        /// </summary>
        private static uint GetCanId(MessageModel m)
        {
            if (m.DbcRawMessageId is not null)
                return m.DbcRawMessageId.Value;

            if (!m.FrameFormat.Equals(Announce.FrameFormatExtended, StringComparison.OrdinalIgnoreCase))
                return m.CanId;

            return m.CanId | 0x80000000U;
        }

        private static int GetSendTypeIndex(MessageModel m)
        {
            // An explicit send-type index wins over deriving one from SendType text.
            if (m.GenMsgSendTypeIndex is not null)
                return m.GenMsgSendTypeIndex.Value;
            return SendTypeIndexFromText(m.SendType, m.IsCanFd);
        }

        private static int SendTypeIndexFromText(string sendType, bool canFd)
        {
            // The text is lowercased and compared ordinally against the case labels, so a label
            // only matches if its Announce constant is lowercase.
            string? key = sendType.ToLowerInvariant();
            if (canFd)
                return key switch
                {
                    Announce.GenMsgSendTypeCyclic => 0,
                    Announce.GenMsgSendTypeCyicOnWrite => 7,
                    Announce.GenMsgSendTypeCiclonSendTimes => 8,
                    _ => 8
                };

            // Classic CAN maps the five known texts to 0, 2, 3, 4 and 5, and anything else to 1.
            return key switch
            {
                Announce.GenMsgSendTypeCyclic => 0,
                Announce.GenMsgSendTypeCyicOnWrite => 2,
                Announce.GenMsgSendTypeCyclicIfActive => 3,
                Announce.GenMsgSendTypeCyclicWithRepeatingMessageCycle => 4,
                Announce.GenMsgSendTypeCyclicifactiveAndCyiconwrite => 5,
                _ => 1
            };
        }

        /// <summary>
        /// Frame-format code: 0 standard and 1 extended for classic CAN, 14 standard and 15
        /// extended for CAN FD; any FrameFormat other than the extended constant counts as
        /// standard.
        /// </summary>
        private static int GetVFrameFormatValue(MessageModel m)
        {
            bool isExtended = m.FrameFormat.Equals(Announce.FrameFormatExtended, StringComparison.OrdinalIgnoreCase);
            if (m.IsCanFd)
                return isExtended ? 15 : 14;

            return isExtended ? 1 : 0;
        }

        /// <summary>
        /// Invariant culture keeps the decimal separator as '.' on every machine locale.
        /// </summary>
        private static string FormatNumber(double d)
            => d.ToString(Announce.FloatFmt, CultureInfo.InvariantCulture);

        /// <summary>
        /// Null or empty gives an empty string; line feeds and carriage returns become spaces so a
        /// value cannot break its line, and the quote, backtick and StringesC tokens are each
        /// replaced by another Announce token.
        /// </summary>
        private static string EscapeDbcString(string? s)
        {
            if (string.IsNullOrEmpty(s))
                return string.Empty;
            return s.Replace(Announce.Quote, Announce.SpcSemicolonSpc)
                .Replace('\n', ' ')
                .Replace('\r', ' ')
                .Replace(Announce.Backtick, Announce.LR)
                .Replace(Announce.StringesC, Announce.VT);
        }
    }
}
