/*
 * Parses LIN description text into a LinNetwork and a list of warnings by reading the header, then
 * the Nodes, Signals, Frames and Schedule_tables sections in turn. Comments are stripped first.
 * Each section is found by its header word, and its body runs up to the matching closing brace.
 * Statements inside are then split on semicolons and commas. Frames bind signals parsed earlier by
 * setting their FrameName and Offset. Schedule tables keep only entries whose frame was parsed.
 * Malformed or missing parts add warnings instead of throwing.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using PrivoTro.Models.Lin;

namespace Configuration;

internal sealed partial class LinDatabaseParser
{
    /// <summary>
    /// A null, empty or whitespace path and a nonexistent file are rejected. Otherwise the whole
    /// file is read as text and passed to Parse.
    /// </summary>
    public NetworkReadResult ParseFile(string path)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);

        if (!File.Exists(path))
        {
            throw new FileNotFoundException("LDF 檔案不存在。", path);
        }

        return Parse(File.ReadAllText(path));
    }

    public NetworkReadResult Parse(string text)
    {
        ArgumentNullException.ThrowIfNull(text);

        var warnings = new List<string>();
        // Comments go first, so that braces, semicolons or commas inside them never reach the
        // block and statement splitting below.
        var cleaned = RemoveComments(text);
        var network = new LinNetwork();

        // Order matters: frames look up signals parsed earlier, and schedule tables look up
        // frames.
        ParseHeader(cleaned, network, warnings);
        ParseNodes(cleaned, network, warnings);
        ParseSignals(cleaned, network, warnings);

        // A version such as "2.1" selects enhanced checksums for every frame, and anything else,
        // such as "1.3", selects classic. If no version was declared, whatever ProtocolVersion
        // held before parsing decides.
        var isClassic = !network.ProtocolVersion.StartsWith("2", StringComparison.Ordinal);
        ParseFrames(cleaned, network, isClassic, warnings);
        ParseScheduleTables(cleaned, network, warnings);

        if (network.Nodes.Count == 0)
        {
            warnings.Add("LDF 未內嵌節點清單，偏好設定的顯示色票可能無法生效。");
        }

        if (network.Frames.Count == 0)
        {
            warnings.Add("LDF 未解析到任何訊框。");
        }

        // The local role is set to Master whatever the file says.
        network.LocalNodeRole = LinNodeRole.Master;
        return new NetworkReadResult(network, warnings);
    }

    private static void ParseHeader(string text, LinNetwork network, List<string> warnings)
    {
        var version = ProtocolVersionRegex().Match(text);
        if (version.Success)
        {
            network.ProtocolVersion = version.Groups[1].Value.Trim();
        }
        else
        {
            warnings.Add("LDF 未宣告 LIN_protocol_version。");
        }

        var speed = LinSpeedRegex().Match(text);
        if (speed.Success && double.TryParse(speed.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var speedValue))
        {
            // Values under 1000 are taken as kbit/s and scaled, so "19.2" gives 19200, while
            // "19200" stays 19200. Math.Round absorbs floating-point error in the product.
            network.Speed = speedValue < 1000 ? (int)Math.Round(speedValue * 1000) : (int)Math.Round(speedValue);
        }
        else
        {
            warnings.Add("LDF 未宣告 LIN_speed。");
        }
    }

    private static void ParseNodes(string text, LinNetwork network, List<string> warnings)
    {
        if (!TryReadHeadedBlock(text, "Nodes", out var block))
        {
            return;
        }

        // Matches "Master: name, base ms" with an optional ", jitter ms". For example, "Master:
        // CEM, 5 ms, 0.1 ms" sets TimeBaseMs to 5 and JitterMs to 0.1.
        var master = MasterRegex().Match(block);
        if (master.Success)
        {
            var masterName = master.Groups[1].Value.Trim();
            network.MasterNodeName = masterName;
            // The master is added before any slave, so it comes first in Nodes.
            network.Nodes.Add(new LinNode { Name = masterName, Role = LinNodeRole.Master });

            // The group accepts any run of digits and dots, so text like "5..0" fails to parse and
            // leaves TimeBaseMs unchanged.
            if (double.TryParse(master.Groups[2].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var timeBase))
            {
                network.TimeBaseMs = timeBase;
            }

            if (master.Groups[3].Success && double.TryParse(master.Groups[3].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var jitter))
            {
                network.JitterMs = jitter;
            }
        }
        else
        {
            warnings.Add("LDF Nodes 區塊未宣告 Master。");
        }

        // The capture runs to the first semicolon, and its comma-separated names each become a
        // slave node.
        var slaves = SlavesRegex().Match(block);
        if (slaves.Success)
        {
            foreach (var slave in SplitList(slaves.Groups[1].Value))
            {
                network.Nodes.Add(new LinNode { Name = slave, Role = LinNodeRole.Slave });
            }
        }
    }

    private static void ParseSignals(string text, LinNetwork network, List<string> warnings)
    {
        if (!TryReadHeadedBlock(text, "Signals", out var block))
        {
            return;
        }

        foreach (var entry in SplitStatements(block))
        {
            var colon = entry.IndexOf(':');
            // Skips pieces with no colon, and pieces with an empty name (colon at index 0).
            if (colon <= 0)
            {
                continue;
            }

            var signalName = entry[..colon].Trim();
            // Only the first three values are read: size, initial value, publisher. Any later
            // values are ignored.
            var values = SplitList(entry[(colon + 1)..]);
            if (values.Count < 2)
            {
                warnings.Add($"LIN Signals {signalName} 內容不足。");
                continue;
            }

            if (!int.TryParse(values[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var size))
            {
                warnings.Add($"LIN Signals {signalName} 的 size 不是整數。");
                continue;
            }

            // The initial value may be hex or decimal. Unparsable text becomes 0.
            var init = ParseUInt(values[1]);
            var publisher = values.Count >= 3 ? values[2] : string.Empty;

            // Each signal starts little-endian and bound to no frame. ParseFrames later fills
            // FrameName and Offset.
            network.Signals.Add(new LinSignal
            {
                Name = signalName,
                SizeBits = size,
                InitValue = init,
                Publisher = publisher,
                ByteOrder = LinByteOrder.LittleEndian
            });
        }
    }

    private static void ParseFrames(string text, LinNetwork network, bool isClassic, List<string> warnings)
    {
        if (!TryReadHeadedBlock(text, "Frames", out var block))
        {
            return;
        }

        // Frame headers are matched one after another. The cursor jumps past each body's closing
        // brace, so text inside a body is never taken as the next frame header.
        var cursor = 0;
        while (cursor < block.Length)
        {
            var match = FrameRegex().Match(block, cursor);
            if (!match.Success)
            {
                break;
            }

            // FrameRegex ends on '{', so the last matched character is the body's opening brace.
            var bodyOpen = match.Index + match.Length - 1;
            if (!TryFindMatchingBrace(block, bodyOpen, out var bodyClose))
            {
                warnings.Add($"LIN Frames 內的 {match.Groups[1].Value} 缺少結束大括號。");
                break;
            }

            var frameName = match.Groups[1].Value.Trim();
            // Accepts hex or decimal, e.g. "0x10" gives 16.
            var frameId = (int)ParseUInt(match.Groups[2].Value);
            var publisher = match.Groups[3].Value.Trim();
            // The group is digits only, so the fallback of 8 applies only when the number
            // overflows int.
            var length = int.TryParse(match.Groups[4].Value, out var declaredLength) ? declaredLength : 8;

            var frame = new LinFrame
            {
                Name = frameName,
                FrameId = frameId,
                Publisher = publisher,
                LengthBytes = length,
                Checksum = isClassic ? LinChecksumType.Classic : LinChecksumType.Enhanced
            };
            network.Frames.Add(frame);

            var body = block[(bodyOpen + 1)..bodyClose];
            foreach (var statement in SplitStatements(body))
            {
                // Each statement is expected as "signal, bitOffset". Shorter statements are
                // skipped.
                var values = SplitList(statement);
                if (values.Count < 2)
                {
                    continue;
                }

                // Each signal is bound to at most one frame: only signals without a FrameName
                // qualify, so a second frame naming the same signal gets a warning instead.
                var signal = network.Signals.FirstOrDefault(s =>
                    string.Equals(s.Name, values[0], StringComparison.OrdinalIgnoreCase) &&
                    string.IsNullOrEmpty(s.FrameName));

                if (signal is null)
                {
                    warnings.Add($"LIN Frames 內的 {frameName} 參照不存在的 Signals {values[0]}。");
                    continue;
                }

                signal.FrameName = frameName;
                // A non-integer offset becomes 0.
                signal.Offset = int.TryParse(values[1], out var offset) ? offset : 0;
            }

            cursor = bodyClose + 1;
        }
    }

    private static void ParseScheduleTables(string text, LinNetwork network, List<string> warnings)
    {
        if (!TryReadHeadedBlock(text, "Schedule_tables", out var block))
        {
            return;
        }

        // Entries are checked against frames already parsed, ignoring case.
        var knownFrames = new HashSet<string>(network.Frames.Select(f => f.Name), StringComparer.OrdinalIgnoreCase);

        var cursor = 0;
        while (cursor < block.Length)
        {
            // Any identifier followed by '{' starts a table.
            var match = ScheduleTableRegex().Match(block, cursor);
            if (!match.Success)
            {
                break;
            }

            var bodyOpen = match.Index + match.Length - 1;
            if (!TryFindMatchingBrace(block, bodyOpen, out var bodyClose))
            {
                warnings.Add($"LIN Schedule_tables 內的 {match.Groups[1].Value} 缺少結束大括號。");
                break;
            }

            var table = new LinScheduleTable { Name = match.Groups[1].Value.Trim() };
            var body = block[(bodyOpen + 1)..bodyClose];

            foreach (var statement in SplitStatements(body))
            {
                // Only "Frame delay N ms" statements match, ignoring case. Other statement forms
                // are skipped silently.
                var entry = EntryRegex().Match(statement);
                if (!entry.Success)
                {
                    continue;
                }

                var frameName = entry.Groups[1].Value.Trim();
                if (!knownFrames.Contains(frameName))
                {
                    warnings.Add($"LIN Schedule_tables {table.Name} 參照不存在的 Frame {frameName}。");
                    continue;
                }

                // A delay that matches digits and dots but fails to parse, such as "1.2.3", falls
                // back to 10 ms.
                var delay = double.TryParse(entry.Groups[2].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsedDelay) ? parsedDelay : 10.0;
                table.Entries.Add(new LinScheduleEntry { FrameName = frameName, DelayMs = delay });
            }

            // A table is added even when none of its entries survived.
            network.ScheduleTables.Add(table);
            cursor = bodyClose + 1;
        }
    }

    private static string RemoveComments(string text)
    {
        var noBlock = BlockCommentRegex().Replace(text, string.Empty);
        return LineCommentRegex().Replace(noBlock, string.Empty);
    }

    private static bool TryReadHeadedBlock(string text, string header, out string body)
    {
        body = string.Empty;
        // The word boundaries make the header match only as a whole word, and matching is
        // case-sensitive. Only the first occurrence is used.
        var headerRegex = new Regex(@"\b" + Regex.Escape(header) + @"\b\s*\{");
        var match = headerRegex.Match(text);
        if (!match.Success)
        {
            return false;
        }

        // The match ends on '{', which is passed to the brace search.
        var open = match.Index + match.Length - 1;
        if (!TryFindMatchingBrace(text, open, out var close))
        {
            return false;
        }

        body = text[(open + 1)..close];
        return true;
    }

    /// <summary>
    /// Counts depth from openIndex, which should hold '{'. The first '}' that brings depth back to
    /// zero closes it, e.g. "{a{b}c}" from 0 gives 6. Unbalanced text returns false with closeIndex
    /// -1.
    /// </summary>
    private static bool TryFindMatchingBrace(string text, int openIndex, out int closeIndex)
    {
        closeIndex = -1;
        var depth = 0;
        for (var i = openIndex; i < text.Length; i++)
        {
            if (text[i] == '{')
            {
                depth++;
            }
            else if (text[i] == '}')
            {
                depth--;
                if (depth == 0)
                {
                    closeIndex = i;
                    return true;
                }
            }
        }

        return false;
    }

    private static IEnumerable<string> SplitStatements(string body)
    {
        // Pieces are trimmed and empty ones dropped, so a trailing ';' adds no statement.
        foreach (var raw in body.Split(';'))
        {
            var trimmed = raw.Trim();
            if (trimmed.Length > 0)
            {
                yield return trimmed;
            }
        }
    }

    private static List<string> SplitList(string value)
    {
        // Items are trimmed and blank ones dropped, so " a , , b " yields ["a", "b"].
        return value.Split(',').Select(item => item.Trim())
            .Where(s => s.Length > 0)
            .ToList();
    }

    /// <summary>
    /// "0x1F" gives 31 and "12" gives 12. Negative, oversized or unparsable text gives 0.
    /// </summary>
    private static uint ParseUInt(string value)
    {
        value = value.Trim();
        if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
        {
            return uint.TryParse(value.AsSpan(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var hex) ? hex : 0u;
        }

        return uint.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var dec) ? dec : 0u;
    }

    /// <summary>
    /// Each pattern is built once per type and returned through a matching accessor method.
    /// </summary>
    private static readonly Regex BlockCommentRegexInstance = new(@"/\*.*?\*/", RegexOptions.Singleline);

    private static Regex BlockCommentRegex() => BlockCommentRegexInstance;

    private static readonly Regex LineCommentRegexInstance = new(@"//[^\r\n]*");

    private static Regex LineCommentRegex() => LineCommentRegexInstance;

    private static readonly Regex ProtocolVersionRegexInstance = new(@"LIN_protocol_version\s*=\s*""([^""]*)""");

    private static Regex ProtocolVersionRegex() => ProtocolVersionRegexInstance;

    /// <summary>
    /// Captures only the number, so "19.2 kbps" yields "19.2".
    /// </summary>
    private static readonly Regex LinSpeedRegexInstance = new(@"LIN_speed\s*=\s*([\d.]+)");

    private static Regex LinSpeedRegex() => LinSpeedRegexInstance;

    private static readonly Regex MasterRegexInstance = new(@"Master\s*:\s*([A-Za-z_]\w*)\s*,\s*([\d.]+)\s*ms\s*(?:,\s*([\d.]+)\s*ms)?");
    private static Regex MasterRegex() => MasterRegexInstance;

    private static readonly Regex SlavesRegexInstance = new(@"Slaves\s*:\s*([^;]*)");

    private static Regex SlavesRegex() => SlavesRegexInstance;

    /// <summary>
    /// Matches headers such as "Frm1: 0x10, CEM, 8 {", capturing name, identifier, publisher and
    /// byte length.
    /// </summary>
    private static readonly Regex FrameRegexInstance = new(@"([A-Za-z_]\w*)\s*:\s*(0[xX][0-9A-Fa-f]+|\d+)\s*,\s*([A-Za-z_]\w*)\s*,\s*(\d+)\s*\{");

    private static Regex FrameRegex() => FrameRegexInstance;

    private static readonly Regex ScheduleTableRegexInstance = new(@"([A-Za-z_]\w*)\s*\{");

    private static Regex ScheduleTableRegex() => ScheduleTableRegexInstance;

    /// <summary>
    /// The '^' anchor works because statements arrive trimmed.
    /// </summary>
    private static readonly Regex EntryRegexInstance = new(@"^([A-Za-z_]\w*)\s+delay\s+([\d.]+)\s*ms", RegexOptions.IgnoreCase);
    private static Regex EntryRegex() => EntryRegexInstance;
}
