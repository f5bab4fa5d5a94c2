/*
 * Reads DBC text with a hand-written tokenizer and a keyword-driven parser. Parser first splits
 * the whole text into tokens that carry their source line. Read then dispatches on each
 * statement's keyword. BO_ sets the current message so that the following SG_ statements attach to
 * it. Later sections such as CM_, BA_, VAL_, SIG_VALTYPE_ and SG_MUL_VAL_ find messages and
 * signals through two lookups keyed by raw id, which are filled while frames are read. After the
 * loop, the raw header lines are copied, the attributes the model has members for are applied, and
 * multiplexers are linked.
 */
using System.Globalization;
using System.Text;
using Configuration;
using PrivoTro;
using PrivoTro.Models;

namespace App.Dbc;

/// <summary>
/// Reads DBC text: nodes, frames and signals into the model, and what the model has no place for
/// into its <see cref="DbcPreservation"/>, so that <see cref="DbcExporter"/> writes it back. The
/// lines before the node line, the node line and the value tables before the first frame are kept
/// as read; frames and the sections after them are rebuilt from the model and the parsed entries.
/// </summary>
internal static class DbcReader
{
    /// <summary>
    /// A null path reads as empty. Each call builds a new Parser, so nothing carries over between
    /// reads.
    /// </summary>
    public static NetworkDatabase Read(string sourceFilePath, string sourceText)
    {
        ArgumentNullException.ThrowIfNull(sourceText);
        return new Parser(sourceFilePath ?? string.Empty, sourceText).Read();
    }

    /// <summary>
    /// Sets <see cref="SignalModel.IsMultiplexer"/> from the indicator ("M", or "mNM" for a
    /// multiplexed multiplexor) and points each multiplexed signal without a multiplexor at the
    /// plain "M" signal of its frame.
    /// </summary>
    internal static void LinkMultiplexers(NetworkDatabase database)
    {
        // Signals are grouped by message name case-insensitively, so messages whose names differ
        // only in case count as one frame here.
        foreach (IGrouping<string, SignalModel> frame in database.Signals.GroupBy(s => s.MessageName, StringComparer.OrdinalIgnoreCase))
        {
            // Only the first plain "M" signal becomes the default multiplexor, never an "mNM" one.
            // With none, multiplexed signals in the frame get no multiplexor.
            string? multiplexor = frame.FirstOrDefault(s => s.Multiplexing == "M")?.SignalName;
            foreach (SignalModel signal in frame)
            {
                // Both "M" and "mNM" end in M, so both are flagged; the flag is recomputed on
                // every call.
                signal.IsMultiplexer = signal.Multiplexing.EndsWith("M", StringComparison.Ordinal);
                // A signal already linked, for example by SG_MUL_VAL_, keeps its multiplexor, and
                // the multiplexor itself is never pointed at itself.
                if (signal.MultiplexValue.HasValue && string.IsNullOrEmpty(signal.MultiplexerSignal) && signal.SignalName != multiplexor)
                    signal.MultiplexerSignal = multiplexor;
            }
        }
    }

    /// <summary>
    /// IsString keeps a quoted ";" or ":" from being taken as punctuation. Line is the line on
    /// which the token starts.
    /// </summary>
    private sealed class Token
    {
        public Token(string text, bool isString, int line)
        {
            Text = text;
            IsString = isString;
            Line = line;
        }

        public string Text { get; }

        public bool IsString { get; }

        public int Line { get; }
    }

    private sealed class Parser
    {
        private readonly string fileName;
        private readonly string text;
        private readonly List<Token> tokens = new();
        private readonly NetworkDatabase database;
        private readonly DbcPreservation preservation = new();
        /// <summary>
        /// Keyed by the raw DBC id with bit 31 included, because the later sections refer to frames
        /// by that value. The first frame with a given id is the one found.
        /// </summary>
        private readonly Dictionary<uint, MessageModel> messagesById = new();
        /// <summary>
        /// Keyed by SignalKey. A repeated signal name within one frame replaces the earlier entry,
        /// so later sections reach only the last one.
        /// </summary>
        private readonly Dictionary<string, SignalModel> signalsByKey = new();
        /// <summary>
        /// Index of the next unread token; every Read helper advances it.
        /// </summary>
        private int position;
        /// <summary>
        /// Set by each BO_ and never cleared, so an SG_ attaches to the most recent frame even when
        /// other statements stand between them.
        /// </summary>
        private MessageModel? currentMessage;

        public Parser(string sourceFilePath, string text)
        {
            fileName = Path.GetFileName(sourceFilePath);
            this.text = text;
            // The preservation object is attached here, so everything stored into it during
            // parsing ends up in the returned database.
            database = new NetworkDatabase { SourceFilePath = sourceFilePath, DbcPreservation = preservation };
        }

        public NetworkDatabase Read()
        {
            Tokenize();
            // nodeLine is the line of the BU_ statement, with 0 meaning none was seen.
            // preFrameEndLine is the line of the first keyword after it that is not VAL_TABLE_,
            // and it marks where the raw-kept lines end.
            int nodeLine = 0;
            int preFrameEndLine = 0;
            while (position < tokens.Count)
            {
                Token keyword = Next();
                // Every statement must begin with a name token; a stray number, string or
                // punctuation here throws.
                if (keyword.IsString || !IsName(keyword.Text))
                    throw Fail(keyword, "a section keyword");
                if (nodeLine > 0 && preFrameEndLine == 0 && keyword.Text != "VAL_TABLE_")
                    preFrameEndLine = keyword.Line;

                switch (keyword.Text)
                {
                    // The version string is discarded here; when a BU_ line follows, it survives
                    // among the raw header lines.
                    case "VERSION": ReadString(); break;
                    case "NS_":
                        Expect(":");
                        // The new-symbol list names keywords; it ends where the bus section or the nodes begin.
                        while (position < tokens.Count && tokens[position].Text is not ("BS_" or "BU_" or "BO_"))
                            position++;
                        break;
                    // Every token on the BS_ keyword's line is skipped, whatever it holds.
                    case "BS_": SkipLine(keyword.Line); break;
                    case "BU_":
                        nodeLine = keyword.Line;
                        // The node list is read only from the BU_ keyword's own line.
                        ReadNodes(keyword.Line);
                        break;
                    case "VAL_TABLE_": ReadNamedValueTable(); break;
                    // Only the frame header is read here; its signals arrive as separate SG_
                    // statements in this same loop.
                    case "BO_": ReadMessage(); break;
                    case "SG_": ReadSignal(keyword); break;
                    case "BO_TX_BU_": ReadTransmitters(); break;
                    case "CM_": ReadComment(); break;
                    case "BA_DEF_": ReadAttributeDefinition(false); break;
                    case "BA_DEF_REL_": ReadAttributeDefinition(true); break;
                    case "BA_DEF_DEF_": ReadDefault(preservation.AttributeDefaults); break;
                    case "BA_DEF_DEF_REL_": ReadDefault(preservation.RelationAttributeDefaults); break;
                    case "BA_": ReadAttribute(); break;
                    case "BA_REL_": ReadRelationAttribute(); break;
                    case "VAL_": ReadValueDescriptions(); break;
                    case "SIG_VALTYPE_": ReadValueType(); break;
                    case "SG_MUL_VAL_": ReadExtendedMultiplexing(); break;
                    case "EV_": ReadEnvironmentVariable(); break;
                    case "SIG_GROUP_": ReadSignalGroup(); break;
                    // Tokens are skipped up to and including the next ";" token; a statement that
                    // lacks one consumes the rest of the file without an error.
                    default:
                        // Sections the model keeps nowhere (SGTYPE_, CAT_, FILTER, ...).
                        while (position < tokens.Count && Next().Text != ";")
                        {
                        }

                        break;
                }
            }

            // KeepRawLines needs the two line markers found by the loop. ApplyMappedAttributes
            // needs every BA_, BA_DEF_ and BA_DEF_DEF_, which may follow the frames. Linking comes
            // last so that multiplexors set by SG_MUL_VAL_ are kept.
            KeepRawLines(nodeLine, preFrameEndLine);
            ApplyMappedAttributes();
            LinkMultiplexers(database);
            return database;
        }

        private void ReadNodes(int line)
        {
            Expect(":");
            // The next statement's keyword is also a name, so the line check is what ends the
            // list; nodes on a following line are not read as nodes.
            while (position < tokens.Count && tokens[position].Line == line && !tokens[position].IsString && IsName(tokens[position].Text))
                database.Ecus.Add(new EcuModel { EcuName = Next().Text });
        }

        /// <summary>
        /// Named value tables are kept only in the preservation and are not attached to any signal.
        /// </summary>
        private void ReadNamedValueTable()
        {
            DbcNamedValueTableEntry entry = new() { Name = ReadName() };
            entry.Choices = ReadChoices();
            preservation.NamedValueTables.Add(entry);
        }

        private void ReadMessage()
        {
            uint rawId = ReadUInt();
            string name = ReadName();
            Expect(":");
            int size = ReadInt();
            string transmitter = ReadName();
            // Bit 31 of the raw id is the extended flag, and the low 31 bits are the CAN id. For
            // example, raw 2147484672 gives CanId 1024 and Extended. The Vector__XXX transmitter
            // placeholder becomes an empty transmitter.
            currentMessage = new MessageModel
            {
                MessageName = name,
                DbcRawMessageId = rawId,
                CanId = rawId & 0x7FFFFFFFu,
                FrameFormat = (rawId & 0x80000000u) != 0 ? "Extended" : "Standard",
                Dlc = size,
                TransmitterEcu = transmitter == DbcKnownValues.Vector__XXX ? string.Empty : transmitter,
            };
            database.Messages.Add(currentMessage);
            // Both frames of a duplicated raw id are added to Messages, but lookups reach only the
            // first.
            if (!messagesById.ContainsKey(rawId))
                messagesById[rawId] = currentMessage;
        }

        private void ReadSignal(Token keyword)
        {
            if (currentMessage is null)
                throw Error(keyword.Line, "SG_ comes before any BO_ frame.");

            SignalModel signal = new() { SignalName = ReadName(), MessageName = currentMessage.MessageName };
            // Any token other than ":" after the signal name is read as a multiplex indicator.
            if (Peek().Text != ":")
                ReadMultiplexIndicator(signal);
            Expect(":");
            signal.StartBit = ReadInt();
            Expect("|");
            signal.BitLength = ReadInt();
            Expect("@");
            Token order = Next();
            signal.ByteOrder = order.Text switch
            {
                "1" => "LittleEndian",
                "0" => "BigEndian",
                _ => throw Fail(order, "byte order 0 or 1"),
            };
            Token sign = Next();
            if (sign.Text is not ("+" or "-"))
                throw Fail(sign, "value type + or -");
            // "-" marks a signed value and "+" an unsigned one; anything else has already thrown.
            signal.IsSigned = sign.Text == "-";
            Expect("(");
            signal.Factor = ReadNumber();
            Expect(",");
            signal.Offset = ReadNumber();
            Expect(")");
            Expect("[");
            signal.Minimum = ReadNumber();
            Expect("|");
            signal.Maximum = ReadNumber();
            Expect("]");
            // The line of the unit string is recorded so that receivers count only when they start
            // on that same line.
            int unitLine = Peek().Line;
            signal.Unit = ReadString();

            // Receivers stand on the signal's own line, separated by commas.
            List<string> receivers = new();
            // Without the line check, the keyword of the next statement, which is a name, would be
            // read as a receiver.
            if (position < tokens.Count && Peek().Line == unitLine && !Peek().IsString && IsName(Peek().Text))
            {
                receivers.Add(ReadName());
                while (position < tokens.Count && Peek().Text == ",")
                {
                    position++;
                    receivers.Add(ReadName());
                }
            }

            // The placeholder is dropped, so receivers "A, Vector__XXX" give "A", and no receivers
            // give the empty string.
            signal.ReceiverEcu = string.Join(",", receivers.Where(r => r != DbcKnownValues.Vector__XXX));
            database.Signals.Add(signal);
            // DbcRawMessageId was set in ReadMessage, so it has a value for every current message.
            signalsByKey[SignalKey(currentMessage.DbcRawMessageId!.Value, signal.SignalName)] = signal;
        }

        private void ReadMultiplexIndicator(SignalModel signal)
        {
            Token indicator = Next();
            // Multiplexing keeps the full indicator text, which LinkMultiplexers later checks for
            // a trailing M.
            signal.Multiplexing = indicator.Text;
            if (indicator.Text == "M")
                return;

            // For "m3M" the trailing M is cut off, leaving "m3"; for "m3" the text is unchanged.
            string value = indicator.Text.EndsWith("M", StringComparison.Ordinal) ? indicator.Text.Substring(0, indicator.Text.Length - 1) : indicator.Text;
            // NumberStyles.None accepts digits only, so "m3" gives 3, while "m", "m-1" or "x3"
            // throw.
            if (!value.StartsWith("m", StringComparison.Ordinal)
                || !int.TryParse(value.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out int multiplexValue))
                throw Fail(indicator, "a multiplex indicator (M, mN or mNM) or ':'");
            signal.MultiplexValue = multiplexValue;
        }

        private void ReadTransmitters()
        {
            // For an unknown frame id the sender names are still consumed, then discarded.
            MessageModel? message = FindMessage(ReadUInt());
            Expect(":");
            foreach (string sender in ReadNameList())
                message?.AdditionalSenders.Add(sender);
        }

        private void ReadComment()
        {
            // A comment that starts with a string belongs to the network and is discarded after it
            // is read.
            if (Peek().IsString)
            {
                // The network's own comment: the model has no place for it.
                ReadString();
                Expect(";");
                return;
            }

            Token kind = Next();
            switch (kind.Text)
            {
                case "BU_":
                {
                    string node = ReadName();
                    string comment = ReadString();
                    // The first ECU with exactly this name gets the comment; a comment for an
                    // unknown node is dropped.
                    EcuModel? ecu = database.Ecus.FirstOrDefault(e => e.EcuName == node);
                    if (ecu is not null)
                        ecu.Description = comment;
                    break;
                }
                case "BO_":
                {
                    MessageModel? message = FindMessage(ReadUInt());
                    string comment = ReadString();
                    if (message is not null)
                        message.Description = comment;
                    break;
                }
                case "SG_":
                {
                    // C# evaluates arguments left to right, so the id is read before the name,
                    // matching their order in the file.
                    SignalModel? signal = FindSignal(ReadUInt(), ReadName());
                    string comment = ReadString();
                    if (signal is not null)
                        signal.Description = comment;
                    break;
                }
                case "EV_":
                {
                    string name = ReadName();
                    string comment = ReadString();
                    // The comment attaches only when the EV_ statement came earlier in the file;
                    // otherwise it is dropped.
                    DbcEnvironmentVariableEntry? variable = preservation.EnvironmentVariables.FirstOrDefault(e => e.Name == name);
                    if (variable is not null)
                        variable.Comment = comment;
                    break;
                }
                default:
                    throw Fail(kind, "BU_, BO_, SG_, EV_ or a string after CM_");
            }

            Expect(";");
        }

        private void ReadAttributeDefinition(bool isRelation)
        {
            DbcAttributeDefinitionEntry entry = new() { IsRelation = isRelation };
            // A relation definition always names its relation kind. A plain definition names an
            // object kind only when a string does not follow directly; network-level definitions
            // have no kind.
            if (isRelation)
                entry.RelationKind = ReadName();
            else if (!Peek().IsString)
                entry.TargetKind = ReadName();
            entry.Name = ReadString();
            entry.TypeName = ReadName();
            // ENUM labels are read with ReadValue until the semicolon, and the commas between them
            // are skipped.
            if (entry.TypeName == "ENUM")
            {
                while (Peek().Text != ";")
                {
                    if (Peek().Text == ",")
                        position++;
                    else
                        entry.EnumLabels.Add(ReadValue());
                }
            }
            else if (Peek().Text != ";")
            {
                // Any other type that has something before the semicolon must have exactly two
                // limits, or Expect throws; a type with no limits leaves both unset.
                entry.Minimum = ReadValue();
                entry.Maximum = ReadValue();
            }

            Expect(";");
            preservation.AttributeDefinitions.Add(entry);
            // The labels of these two message enums are copied to the network, where
            // ApplyMappedAttributes uses them to turn stored indexes into labels.
            if (!isRelation && entry.TargetKind == "BO_" && entry.TypeName == "ENUM")
            {
                if (entry.Name == "VFrameFormat")
                    database.Network.VFrameFormatEnumLabels.AddRange(entry.EnumLabels);
                else if (entry.Name == "GenMsgSendType")
                    database.Network.GenMsgSendTypeEnumLabels.AddRange(entry.EnumLabels);
            }
        }

        private void ReadDefault(Dictionary<string, string> defaults)
        {
            string name = ReadString();
            // A later default for the same attribute name replaces the earlier one.
            defaults[name] = ReadValue();
            Expect(";");
        }

        private void ReadAttribute()
        {
            string name = ReadString();
            // The target starts as the network. A node, frame or signal that cannot be found sets
            // it to null, and the value is then read and dropped.
            Dictionary<string, string>? target = database.Network.Attributes;
            if (!Peek().IsString)
            {
                switch (Peek().Text)
                {
                    case "BU_":
                        position++;
                        string node = ReadName();
                        target = database.Ecus.FirstOrDefault(e => e.EcuName == node)?.Attributes;
                        break;
                    case "BO_":
                        position++;
                        target = FindMessage(ReadUInt())?.Attributes;
                        break;
                    case "SG_":
                        position++;
                        target = FindSignal(ReadUInt(), ReadName())?.Attributes;
                        break;
                    // Attributes of environment variables are always read and discarded.
                    case "EV_":
                        position++;
                        ReadName();
                        target = null;
                        break;
                }
            }

            string value = ReadValue();
            Expect(";");
            if (target is not null)
                target[name] = value;
        }

        private void ReadRelationAttribute()
        {
            DbcRelationAttributeEntry entry = new() { AttributeName = ReadString() };
            Token kind = Next();
            // Relation kinds other than node-to-frame and node-to-signal are skipped up to the
            // semicolon; Next throws if the file ends first.
            if (kind.Text is not ("BU_BO_REL_" or "BU_SG_REL_"))
            {
                // Node/environment-variable relations have no entry in the preservation.
                while (Next().Text != ";")
                {
                }

                return;
            }

            entry.IsMessageRelation = kind.Text == "BU_BO_REL_";
            entry.NodeName = ReadName();
            // For signal relations the SG_ keyword before the frame id is optional.
            if (!entry.IsMessageRelation && Peek().Text == "SG_")
                position++;
            entry.RawMessageId = ReadUInt();
            if (!entry.IsMessageRelation)
                entry.SignalName = ReadName();
            entry.Value = ReadValue();
            Expect(";");
            preservation.RelationAttributes.Add(entry);
        }

        private void ReadValueDescriptions()
        {
            // A leading number means a frame id followed by a signal name; anything else names an
            // environment variable.
            if (IsNumber(Peek()))
            {
                SignalModel? signal = FindSignal(ReadUInt(), ReadName());
                Dictionary<int, string> choices = ReadChoices();
                // The parsed choices replace any value table the signal had; an unknown signal's
                // choices are dropped.
                if (signal is not null)
                    signal.ValueTable = choices;
                return;
            }

            // Value descriptions of an environment variable: the model keeps none.
            ReadName();
            ReadChoices();
        }

        private void ReadValueType()
        {
            SignalModel? signal = FindSignal(ReadUInt(), ReadName());
            // The colon before the value type is optional.
            if (Peek().Text == ":")
                position++;
            int valueType = ReadInt();
            Expect(";");
            if (signal is not null)
                signal.ValueType = valueType;
        }

        private void ReadExtendedMultiplexing()
        {
            // Reads the frame id, the signal name and its multiplexor name, then ranges separated
            // by commas, up to the semicolon.
            DbcSgMulValEntry entry = new() { RawMessageId = ReadUInt(), SignalName = ReadName(), MultiplexerSignal = ReadName() };
            while (Peek().Text != ";")
            {
                if (Peek().Text == ",")
                {
                    position++;
                    continue;
                }

                // The tokenizer splits "3-5" into 3, "-" and 5, because a sign glued to a digit
                // only starts a number when no word character precedes it. Ranges "0-2, 5-5" give
                // ids 0, 1, 2 and 5; a range whose end is below its start adds nothing.
                int from = ReadInt();
                Expect("-");
                int to = ReadInt();
                for (int id = from; id <= to; id++)
                    entry.MultiplexerIds.Add(id);
            }

            Expect(";");
            preservation.SgMulValEntries.Add(entry);
            // The entry is always preserved, but it reaches the model only when its signal was
            // read earlier in the file.
            SignalModel? signal = FindSignal(entry.RawMessageId, entry.SignalName);
            if (signal is not null)
            {
                signal.MultiplexerSignal = entry.MultiplexerSignal;
                signal.MultiplexerIds.AddRange(entry.MultiplexerIds);
            }
        }

        private void ReadEnvironmentVariable()
        {
            DbcEnvironmentVariableEntry entry = new() { Name = ReadName() };
            Expect(":");
            entry.EnvType = ReadInt();
            Expect("[");
            entry.Minimum = ReadNumber();
            Expect("|");
            entry.Maximum = ReadNumber();
            Expect("]");
            entry.Unit = ReadString();
            entry.InitialValue = ReadNumber();
            entry.EnvId = ReadUInt();
            entry.AccessType = ReadName();
            // The access nodes are stored as one comma-joined string.
            entry.AccessNode = string.Join(",", ReadNameList());
            preservation.EnvironmentVariables.Add(entry);
        }

        private void ReadSignalGroup()
        {
            DbcSignalGroupEntry entry = new() { RawMessageId = ReadUInt(), GroupName = ReadName(), Repetitions = ReadInt() };
            Expect(":");
            entry.SignalNames.AddRange(ReadNameList());
            preservation.SignalGroups.Add(entry);
        }

        /// <summary>Names up to the closing semicolon, separated by commas or spaces.</summary>
        private List<string> ReadNameList()
        {
            // Peek throws if the file ends before the semicolon.
            List<string> names = new();
            while (Peek().Text != ";")
            {
                if (Peek().Text == ",")
                    position++;
                else
                    names.Add(ReadName());
            }

            Expect(";");
            return names;
        }

        private Dictionary<int, string> ReadChoices()
        {
            // A repeated value keeps the last label.
            Dictionary<int, string> choices = new();
            while (Peek().Text != ";")
            {
                // Values beyond the int range (0xFFFFFFFF) keep their low 32 bits.
                int value = unchecked((int)(long)ReadNumber());
                choices[value] = ReadString();
            }

            Expect(";");
            return choices;
        }

        private void KeepRawLines(int nodeLine, int preFrameEndLine)
        {
            // Any CRLF in the text makes CRLF the line ending; otherwise any LF makes it LF; text
            // with neither gives null.
            preservation.NewLine = text.Contains("\r\n") ? "\r\n" : text.Contains('\n') ? "\n" : null;
            // Without a BU_ statement, no raw lines are kept.
            if (nodeLine == 0)
                return;

            List<string> lines = DatabaseReader.SplitLines(text).ToList();
            // When no statement follows the node section, end is past the last line, so all
            // remaining lines are taken.
            int end = preFrameEndLine == 0 ? lines.Count + 1 : preFrameEndLine;
            preservation.HeaderLines.AddRange(lines.Take(nodeLine - 1));
            preservation.BuLine = lines[nodeLine - 1];
            preservation.PreFrameLines.AddRange(lines.Skip(nodeLine).Take(end - nodeLine - 1));
        }

        /// <summary>
        /// The attributes the model has members for, each from its own value or else from the
        /// definition's default.
        /// </summary>
        private void ApplyMappedAttributes()
        {
            NetworkModel network = database.Network;
            // Any DBName value, including an empty one, replaces the network name, while BusType
            // applies only when it is not empty.
            if (Attribute(network.Attributes, "DBName") is { } networkName)
                network.NetworkName = networkName;
            if (Attribute(network.Attributes, "BusType") is { Length: > 0 } busType)
                network.BusType = busType;
            // The baud rates must be plain integers; a value such as "500000.0" leaves the model
            // unchanged.
            if (int.TryParse(Attribute(network.Attributes, "Baudrate"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int baudrate))
                network.NominalBaudrate = baudrate;
            if (int.TryParse(Attribute(network.Attributes, "Baudrate_CANFD"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int dataBaudrate))
                network.DataBaudrate = dataBaudrate;

            foreach (MessageModel message in database.Messages)
            {
                // The cycle time is parsed as a double and truncated, so "100.7" gives 100.
                if (double.TryParse(Attribute(message.Attributes, "GenMsgCycleTime"), NumberStyles.Float, CultureInfo.InvariantCulture, out double cycleTime))
                    message.CycleTime = (int)cycleTime;

                // With three labels, "2" gives index 2 and the third label. "7" stores index 7
                // with an empty SendType. A label that is not in the list gives -1 and changes
                // nothing.
                int sendTypeIndex = EnumIndex(Attribute(message.Attributes, "GenMsgSendType"), network.GenMsgSendTypeEnumLabels);
                if (sendTypeIndex >= 0)
                {
                    message.GenMsgSendTypeIndex = sendTypeIndex;
                    message.SendType = sendTypeIndex < network.GenMsgSendTypeEnumLabels.Count ? network.GenMsgSendTypeEnumLabels[sendTypeIndex] : string.Empty;
                }

                // A label containing "FD" in any case sets IsCanFd, and any other label clears it.
                // Only labels starting with "Extended" change the frame format, so a standard
                // label does not undo an extended id bit.
                int frameFormatIndex = EnumIndex(Attribute(message.Attributes, "VFrameFormat"), network.VFrameFormatEnumLabels);
                if (frameFormatIndex >= 0 && frameFormatIndex < network.VFrameFormatEnumLabels.Count)
                {
                    string label = network.VFrameFormatEnumLabels[frameFormatIndex];
                    message.IsCanFd = label.IndexOf("FD", StringComparison.OrdinalIgnoreCase) >= 0;
                    if (label.StartsWith("Extended", StringComparison.OrdinalIgnoreCase))
                        message.FrameFormat = "Extended";
                }
            }

            foreach (SignalModel signal in database.Signals)
            {
                if (double.TryParse(Attribute(signal.Attributes, "GenSigStartValue"), NumberStyles.Float, CultureInfo.InvariantCulture, out double startValue))
                    signal.InitialValue = startValue;
            }
        }

        private string? Attribute(Dictionary<string, string> values, string name)
        {
            // When the object has no value of its own, the default from BA_DEF_DEF_ is looked up
            // by name alone, without checking the object kind; null means neither exists.
            if (values.TryGetValue(name, out string? value))
                return value;
            return preservation.AttributeDefaults.TryGetValue(name, out string? fallback) ? fallback : null;
        }

        /// <summary>An enumeration value written as its index, or as its label.</summary>
        private static int EnumIndex(string? value, List<string> labels)
        {
            // An integer is taken as the index as it stands, even when out of range or negative.
            // Otherwise the result is the label's position under ordinal equality, or -1.
            if (value is null)
                return -1;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int index) ? index : labels.IndexOf(value);
        }

        private MessageModel? FindMessage(uint rawId) => messagesById.TryGetValue(rawId, out MessageModel? message) ? message : null;

        private SignalModel? FindSignal(uint rawId, string name) => signalsByKey.TryGetValue(SignalKey(rawId, name), out SignalModel? signal) ? signal : null;

        /// <summary>
        /// Names cannot contain spaces, because the tokenizer splits on whitespace, so the space
        /// keeps keys such as "1024 Speed" unambiguous.
        /// </summary>
        private static string SignalKey(uint rawId, string name) => rawId.ToString(CultureInfo.InvariantCulture) + " " + name;

        /// <summary>
        /// Splits the text into quoted strings, words or numbers, and single-character punctuation,
        /// counting lines as it goes so that every error can name a line.
        /// </summary>
        private void Tokenize()
        {
            int line = 1;
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                // Line breaks are checked before other whitespace so that a CRLF pair advances the
                // line count only once.
                if (IsLineBreak(i))
                {
                    line++;
                    i++;
                    continue;
                }

                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }

                if (c == '"')
                {
                    int startLine = line;
                    StringBuilder value = new();
                    for (i++; ; i++)
                    {
                        if (i >= text.Length)
                            throw Error(startLine, "a string is not closed.");
                        if (text[i] == '"')
                            break;
                        // A backslash before a quote or another backslash is dropped and the next
                        // character kept, so the string a\"b reads as a"b.
                        if (text[i] == '\\' && i + 1 < text.Length && text[i + 1] is '"' or '\\')
                            i++;
                        else if (IsLineBreak(i))
                            line++;
                        value.Append(text[i]);
                    }

                    i++;
                    tokens.Add(new Token(value.ToString(), true, startLine));
                    continue;
                }

                int start = i;
                // A sign starts a number only when a digit follows and no word character precedes
                // it: "-5" after a space is one token, while in "3-5" the "-" is punctuation.
                bool signedNumber = c is '-' or '+' && i + 1 < text.Length && char.IsDigit(text[i + 1]) && (i == 0 || !IsWordChar(text[i - 1]));
                if (IsWordChar(c) || signedNumber)
                {
                    // Tokens that begin with a letter or underscore are not numeric, so they never
                    // take a "." or a sign.
                    bool numeric = signedNumber || char.IsDigit(c);
                    for (i++; i < text.Length; i++)
                    {
                        char d = text[i];
                        // Numbers also take a decimal point and a signed exponent (1.5E-003).
                        bool numberPart = numeric && (d == '.' || (d is '-' or '+' && text[i - 1] is 'e' or 'E'));
                        if (!IsWordChar(d) && !numberPart)
                            break;
                    }
                }
                else
                {
                    // Any other character becomes a one-character token, such as ":", "|", "@",
                    // "(" or ",".
                    i++;
                }

                tokens.Add(new Token(text.Substring(start, i - start), false, line));
            }
        }

        /// <summary>
        /// A CR counts as a break only when no LF follows it, so CRLF, LF and a lone CR each count
        /// as one break.
        /// </summary>
        private bool IsLineBreak(int i) => text[i] == '\n' || (text[i] == '\r' && (i + 1 >= text.Length || text[i + 1] != '\n'));

        private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_';

        /// <summary>
        /// A name starts with a letter or underscore; digits may follow.
        /// </summary>
        private static bool IsName(string value) => value.Length > 0 && (char.IsLetter(value[0]) || value[0] == '_');

        /// <summary>
        /// Only the first character is checked, so this decides the kind of token, not whether it
        /// parses.
        /// </summary>
        private static bool IsNumber(Token token) => !token.IsString && token.Text.Length > 0 && (char.IsDigit(token.Text[0]) || token.Text[0] is '-' or '+');

        private Token Peek()
        {
            if (position >= tokens.Count)
                throw Error(tokens.Count > 0 ? tokens[tokens.Count - 1].Line : 1, "the file ends inside a statement.");
            return tokens[position];
        }

        private Token Next()
        {
            Token token = Peek();
            position++;
            return token;
        }

        private void SkipLine(int line)
        {
            // Skips every token that starts on the given line, whatever it holds.
            while (position < tokens.Count && tokens[position].Line == line)
                position++;
        }

        private void Expect(string punctuation)
        {
            Token token = Next();
            // A quoted string whose text equals the punctuation does not match.
            if (token.IsString || token.Text != punctuation)
                throw Fail(token, "'" + punctuation + "'");
        }

        private string ReadName()
        {
            Token token = Next();
            if (token.IsString || !IsName(token.Text))
                throw Fail(token, "a name");
            return token.Text;
        }

        private string ReadString()
        {
            Token token = Next();
            if (!token.IsString)
                throw Fail(token, "a quoted string");
            return token.Text;
        }

        /// <summary>An attribute value or limit as written: a string, a number or a name.</summary>
        private string ReadValue()
        {
            Token token = Next();
            if (!token.IsString && !IsNumber(token) && !IsName(token.Text))
                throw Fail(token, "a value");
            return token.Text;
        }

        private uint ReadUInt()
        {
            Token token = Next();
            // NumberStyles.None accepts digits only, with no sign or spaces; the full 32-bit range
            // lets raw ids with bit 31 set parse.
            if (token.IsString || !uint.TryParse(token.Text, NumberStyles.None, CultureInfo.InvariantCulture, out uint value))
                throw Fail(token, "an unsigned integer");
            return value;
        }

        private int ReadInt()
        {
            Token token = Next();
            // A leading sign is allowed here, unlike in ReadUInt.
            if (token.IsString || !int.TryParse(token.Text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int value))
                throw Fail(token, "an integer");
            return value;
        }

        private double ReadNumber()
        {
            Token token = Next();
            // The invariant culture with NumberStyles.Float reads "1.5E-003" and "-0.25".
            if (token.IsString || !double.TryParse(token.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                throw Fail(token, "a number");
            return value;
        }

        private FormatException Fail(Token token, string expected)
            => Error(token.Line, "expected " + expected + ", found " + (token.IsString ? "\"" + token.Text + "\"" : "'" + token.Text + "'") + ".");

        private FormatException Error(int line, string message)
            => new(fileName + ", line " + line.ToString(CultureInfo.InvariantCulture) + ": " + message);
    }
}
