/*
 * Turns AUTOSAR XML text into a NetworkDatabase in one pass over a parsed XDocument.
 * Compu-methods, signals and PDUs are first indexed by short name. The CAN cluster is then read to
 * collect each frame's identifier and addressing mode. Each CAN frame becomes a message, and its
 * PDU reference leads to the signal mappings that become the message's signals. ECU instances are
 * added after the frames, multiplexed signals are linked to their multiplexors, and the packages
 * that are not rebuilt are stored. References are resolved only by their last path segment, so for
 * each element kind the first definition of a name is the one used.
 */
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using App.Localization;
using Configuration;
using PrivoTro.Models;

namespace App.Dbc;

/// <summary>
/// Reads the AUTOSAR XML that <see cref="NetworkXmlExporter"/> writes: the CAN cluster (bus name,
/// baud rates, channel, frame triggerings with their identifiers), frames, PDUs with their signal
/// mappings, signals, compu-methods and ECU instances, the ADMIN-DATA SDGs into the model and the
/// cluster's into <see cref="NetworkDatabase.MappingParameters"/>, and the packages it does not
/// rebuild into <see cref="ArxmlPreservation"/>. Elements are matched by local name, in any
/// namespace, with the exporter's own tag names.
/// </summary>
internal static class ArxmlReader
{
    /// <summary>
    /// A null path reads as empty. XDocument.Parse throws on malformed XML before any model object
    /// is built.
    /// </summary>
    public static NetworkDatabase Read(string sourceFilePath, string sourceText)
    {
        // Line info is kept so that Number can cast a failing element to IXmlLineInfo and report
        // its line in the FormatException message.
        XDocument document = XDocument.Parse(sourceText, LoadOptions.SetLineInfo);
        // The file name is used only to label error messages.
        string fileName = Path.GetFileName(sourceFilePath ?? string.Empty);
        NetworkDatabase database = new() { SourceFilePath = sourceFilePath ?? string.Empty };

        // All three lookups are built before any frame is read, so references resolve whatever
        // order the packages have in the document.
        Dictionary<string, XElement> compuMethods = ByShortName(document, "COMPU-METHOD");
        Dictionary<string, XElement> signals = ByShortName(document, StringTable.SignalTag());
        Dictionary<string, XElement> pdus = ByShortName(document, "I-SIGNAL-I-PDU");

        // Only the first CAN cluster is read. With no cluster, no frame gets an identifier from a
        // triggering and no frame is marked extended by addressing.
        XElement? cluster = Elements(document, "CAN-CLUSTER").FirstOrDefault();
        // Both dictionaries are keyed by frame short name; ReadCluster fills them from the frame
        // triggerings, and the frame loop below reads them.
        Dictionary<string, uint> identifiers = new();
        Dictionary<string, bool> extendedAddressing = new();
        if (cluster is not null)
            ReadCluster(cluster, database, identifiers, extendedAddressing, fileName);

        foreach (XElement frame in Elements(document, "CAN-FRAME"))
        {
            string name = ShortName(frame);
            Dictionary<string, string> sdgs = Sdgs(frame);
            // A missing FRAME-LENGTH reads as 0, and absent SDGs give empty strings. IsCanFd is
            // set only when the SDG text equals StringTable.TrueText() exactly.
            MessageModel message = new()
            {
                MessageName = name,
                Description = Description(frame),
                Dlc = (int)Number(Child(frame, "FRAME-LENGTH"), fileName),
                TransmitterEcu = Sdg(sdgs, StringTable.TransmitterGid()),
                SendType = Sdg(sdgs, StringTable.SendTypeGid()),
                IsCanFd = Sdg(sdgs, StringTable.CanFdGid()) == StringTable.TrueText(),
            };
            // A frame with no triggering keeps the model's default CanId.
            if (identifiers.TryGetValue(name, out uint identifier))
                message.CanId = identifier;
            // A cycle-time SDG that is not a number stops the whole read with a FormatException
            // that names the frame's line, not the SDG's line.
            if (sdgs.TryGetValue(StringTable.CycleTimeGid(), out string? cycleTime))
                message.CycleTime = (int)Number(cycleTime, frame, fileName);
            // An explicit frame-format SDG wins. Without one, only an extended addressing mode
            // from the triggering changes the format; a standard one leaves the model's default.
            if (sdgs.TryGetValue(StringTable.FrameFormatGid(), out string? frameFormat))
                message.FrameFormat = frameFormat;
            else if (extendedAddressing.TryGetValue(name, out bool extended) && extended)
                message.FrameFormat = StringTable.ExtendedFrameFormat();
            database.Messages.Add(message);

            // Only the first PDU reference under the frame is followed. If that PDU is not in the
            // lookup, the message is still added, with no signals.
            XElement? pduRef = Descendants(frame, StringTable.FramePduRefTag()).FirstOrDefault();
            if (pduRef is not null && pdus.TryGetValue(RefName(pduRef.Value), out XElement? pdu))
                ReadPduSignals(pdu, message.MessageName, signals, compuMethods, database, fileName);
        }

        // Every ECU instance in the document is added, whether or not a frame refers to it.
        foreach (XElement ecu in Elements(document, StringTable.EcuInstanceTag()))
            database.Ecus.Add(new EcuModel { EcuName = ShortName(ecu), Description = Description(ecu) });

        // This runs after all frames have been read, because it groups every signal by message
        // name to find each frame's multiplexor.
        DbcReader.LinkMultiplexers(database);
        ArxmlPreservationHelper.ImportExtraPackages(document, database);
        return database;
    }

    /// <summary>
    /// Sets the network name, baud rates and channel name, copies the remaining cluster SDGs into
    /// MappingParameters, and records per frame name the triggering's identifier and whether it
    /// uses the extended addressing mode.
    /// </summary>
    private static void ReadCluster(XElement cluster, NetworkDatabase database, Dictionary<string, uint> identifiers,
        Dictionary<string, bool> extendedAddressing, string fileName)
    {
        NetworkModel network = database.Network;
        // The short name is only the fallback; an SDG with the network-name GID overrides it.
        network.NetworkName = ShortName(cluster);
        foreach (KeyValuePair<string, string> sdg in Sdgs(cluster))
        {
            // Any other SDG is copied under its GID, so a later SDG with the same key replaces an
            // earlier one.
            if (sdg.Key == StringTable.NetworkNameGid())
                network.NetworkName = sdg.Value;
            else
                database.MappingParameters[sdg.Key] = sdg.Value;
        }

        // The newer schemas give the rate in bit/s, the legacy one in kbit/s.
        if (Descendants(cluster, "BAUDRATE").FirstOrDefault() is { } baudrate)
            network.NominalBaudrate = (int)Number(baudrate, fileName);
        else if (Descendants(cluster, StringTable.SpeedTag()).FirstOrDefault() is { } speed)
            network.NominalBaudrate = (int)Number(speed, fileName) * 1000;
        // The data-phase rate is taken as written, without the kbit/s conversion the legacy speed
        // gets, which turns 500 into 500000.
        if (Descendants(cluster, StringTable.FdBaudrateTag()).FirstOrDefault() is { } dataBaudrate)
            network.DataBaudrate = (int)Number(dataBaudrate, fileName);
        // Only the first physical channel under the cluster names the channel.
        if (Descendants(cluster, "CAN-PHYSICAL-CHANNEL").FirstOrDefault() is { } channel)
            network.ChannelName = ShortName(channel);

        // A triggering without FRAME-REF is stored under the empty name. A second triggering for
        // the same frame overwrites the first, and a missing IDENTIFIER reads as 0.
        foreach (XElement triggering in Descendants(cluster, "CAN-FRAME-TRIGGERING"))
        {
            string frameName = RefName(Child(triggering, "FRAME-REF")?.Value ?? string.Empty);
            identifiers[frameName] = (uint)Number(Child(triggering, "IDENTIFIER"), fileName);
            // The value is compared after trimming, as an exact ordinal match; a triggering
            // without an addressing mode counts as not extended.
            extendedAddressing[frameName] = Child(triggering, StringTable.AddressingModeTag())?.Value.Trim() == StringTable.ExtendedAddressingMode();
        }
    }

    /// <summary>
    /// Builds one SignalModel for each signal-to-PDU mapping of the PDU. A mapping whose signal
    /// reference is absent or names no known signal is skipped without error.
    /// </summary>
    private static void ReadPduSignals(XElement pdu, string messageName, Dictionary<string, XElement> signals,
        Dictionary<string, XElement> compuMethods, NetworkDatabase database, string fileName)
    {
        foreach (XElement mapping in Descendants(pdu, "I-SIGNAL-TO-I-PDU-MAPPING"))
        {
            XElement? signalRef = Child(mapping, StringTable.SignalRefTag());
            if (signalRef is null || !signals.TryGetValue(RefName(signalRef.Value), out XElement? element))
                continue;

            // The SDGs come from the signal element, but the start bit comes from the mapping, so
            // a signal mapped into two PDUs yields two models that can differ in start bit.
            Dictionary<string, string> sdgs = Sdgs(element);
            SignalModel signal = new()
            {
                SignalName = ShortName(element),
                MessageName = messageName,
                Description = Description(element),
                StartBit = (int)Number(Child(mapping, StringTable.StartPositionTag()), fileName),
                BitLength = (int)Number(Child(element, StringTable.LengthTag()), fileName),
                Unit = Sdg(sdgs, StringTable.UnitGid()),
                IsSigned = Sdg(sdgs, StringTable.SignedGid()) == StringTable.TrueText(),
                ReceiverEcu = Sdg(sdgs, StringTable.ReceiverGid()),
                Multiplexing = Sdg(sdgs, StringTable.MultiplexingGid()),
            };

            // The exporter writes every byte order other than the matching one as the default
            // packing order, so only the matching one reads back by name.
            signal.ByteOrder = sdgs.TryGetValue(StringTable.ByteOrderGid(), out string? byteOrder)
                ? byteOrder
                : Child(mapping, "PACKING-BYTE-ORDER")?.Value.Trim() == StringTable.MatchedPackingOrder() ? StringTable.ByteOrderMatchName() : string.Empty;
            // The cast truncates, so a multiplex value of 2.9 becomes 2. Text that is not a number
            // throws, with the signal element's line.
            if (sdgs.TryGetValue(StringTable.MultiplexValueGid(), out string? multiplexValue))
                signal.MultiplexValue = (int)Number(multiplexValue, element, fileName);
            // The initial value is set only when the init-value element has a value descendant
            // that parses as a number; otherwise the model's default stays.
            if (Descendants(element, StringTable.InitValueTag()).FirstOrDefault() is { } initValue
                && ScaledNumber(Descendants(initValue, StringTable.ValueTag()).FirstOrDefault()?.Value) is { } initial)
                signal.InitialValue = initial;

            // The compu-method is applied first so that the SDG scaling below can override it.
            XElement? compuRef = Descendants(element, StringTable.CompuMethodRefTag()).FirstOrDefault();
            if (compuRef is not null && compuMethods.TryGetValue(RefName(compuRef.Value), out XElement? compuMethod))
                ReadCompuMethod(compuMethod, signal);

            // The SDGs carry the scaling as the model held it, so they win over the compu-method.
            if (ScaledNumber(Sdg(sdgs, StringTable.FactorGid())) is { } factor)
                signal.Factor = factor;
            if (ScaledNumber(Sdg(sdgs, StringTable.OffsetGid())) is { } offset)
                signal.Offset = offset;
            // A missing or unparsable SDG keeps whatever ReadCompuMethod set, which can be null.
            signal.Minimum = ScaledNumber(Sdg(sdgs, StringTable.MinimumGid())) ?? signal.Minimum;
            signal.Maximum = ScaledNumber(Sdg(sdgs, StringTable.MaximumGid())) ?? signal.Maximum;
            // A value-table SDG replaces any text table taken from the compu-method; the two are
            // not merged.
            if (sdgs.TryGetValue(StringTable.ValueTableGid(), out string? valueTable))
                signal.ValueTable = ReadValueTable(valueTable, element, fileName);

            database.Signals.Add(signal);
        }
    }

    /// <summary>
    /// A TEXTTABLE compu-method becomes the signal's value table. Any other category is read as
    /// linear from its first scale: the limits become Minimum and Maximum, and the numerator gives
    /// offset and factor.
    /// </summary>
    private static void ReadCompuMethod(XElement compuMethod, SignalModel signal)
    {
        List<XElement> scales = Descendants(compuMethod, "COMPU-SCALE").ToList();
        if (Child(compuMethod, "CATEGORY")?.Value.Trim() == "TEXTTABLE")
        {
            Dictionary<int, string> table = new();
            foreach (XElement scale in scales)
            {
                // Scales whose lower limit is not a number are skipped. Keys are truncated toward
                // zero, so 2.7 becomes 2. A repeated key keeps the last label, and a scale without
                // VT gives an empty label.
                if (ScaledNumber(Child(scale, "LOWER-LIMIT")?.Value) is { } key)
                    table[(int)key] = Descendants(scale, "VT").FirstOrDefault()?.Value ?? string.Empty;
            }

            // An empty table leaves the signal's existing value table in place.
            if (table.Count > 0)
                signal.ValueTable = table;
            return;
        }

        // Only the first scale is read; any later scales are ignored.
        XElement? linear = scales.FirstOrDefault();
        if (linear is null)
            return;
        // Both limits are overwritten even when they are missing, which sets them to null.
        signal.Minimum = ScaledNumber(Child(linear, "LOWER-LIMIT")?.Value);
        signal.Maximum = ScaledNumber(Child(linear, "UPPER-LIMIT")?.Value);
        // Coefficients of every numerator element are collected in document order. A coefficient
        // that is not a number becomes a null entry, which then fails the pattern below.
        List<double?> numerator = Descendants(linear, StringTable.CompuNumeratorTag())
            .SelectMany(n => Descendants(n, StringTable.CoefficientTag()))
            .Select(c => ScaledNumber(c.Value)).ToList();
        // Only exactly two parsed coefficients apply, offset first: a numerator of 10 and 0.5
        // gives Offset 10 and Factor 0.5. Any other count keeps the defaults, and the denominator
        // is not read.
        if (numerator is [{ } offset, { } factor])
        {
            signal.Offset = offset;
            signal.Factor = factor;
        }
    }

    /// <summary>The exporter's value-table SDG: entries "key, separator, label" joined by the table separator.</summary>
    private static Dictionary<int, string> ReadValueTable(string text, XElement element, string fileName)
    {
        // Empty entries are dropped by the split. An entry without the entry separator gets an
        // empty label. A key that is not a number throws with the signal element's line, and a
        // repeated key keeps the last label.
        Dictionary<int, string> table = new();
        foreach (string entry in text.Split(new[] { StringTable.ValueTableSeparator() }, StringSplitOptions.RemoveEmptyEntries))
        {
            int separator = entry.IndexOf(StringTable.ValueEntrySeparator(), StringComparison.Ordinal);
            string key = separator < 0 ? entry : entry.Substring(0, separator);
            // Only the first entry separator splits the entry, so a label may itself contain that
            // separator.
            table[(int)Number(key, element, fileName)] = separator < 0 ? string.Empty : entry.Substring(separator + StringTable.ValueEntrySeparator().Length);
        }

        return table;
    }

    /// <summary>
    /// Matching on LocalName alone makes namespaces and prefixes irrelevant. Both this helper and
    /// Descendants search every depth; this one also accepts the document itself.
    /// </summary>
    private static IEnumerable<XElement> Elements(XContainer root, string localName)
        => root.Descendants().Where(e => e.Name.LocalName == localName);

    private static IEnumerable<XElement> Descendants(XElement parent, string localName)
        => parent.Descendants().Where(e => e.Name.LocalName == localName);

    /// <summary>
    /// Unlike Descendants, this looks only at direct children.
    /// </summary>
    private static XElement? Child(XElement parent, string localName)
        => parent.Elements().FirstOrDefault(e => e.Name.LocalName == localName);

    /// <summary>
    /// The name is trimmed. A missing SHORT-NAME gives the empty string, which can then act as a
    /// lookup key.
    /// </summary>
    private static string ShortName(XElement element) => Child(element, "SHORT-NAME")?.Value.Trim() ?? string.Empty;

    /// <summary>
    /// Reads only the first L-2 directly under DESC, untrimmed; without it the description is
    /// empty.
    /// </summary>
    private static string Description(XElement element)
        => Child(element, "DESC")?.Elements().FirstOrDefault(e => e.Name.LocalName == "L-2")?.Value ?? string.Empty;

    /// <summary>The first element of each short name, so a name that appears twice keeps its first definition.</summary>
    private static Dictionary<string, XElement> ByShortName(XContainer root, string localName)
    {
        // Elements without a short name all share the empty key, so only the first of them is
        // kept.
        Dictionary<string, XElement> byName = new();
        foreach (XElement element in Elements(root, localName))
        {
            string name = ShortName(element);
            if (!byName.ContainsKey(name))
                byName[name] = element;
        }

        return byName;
    }

    /// <summary>The last part of a reference path.</summary>
    private static string RefName(string path)
    {
        // A path without the separator is returned whole. Trimming the result means whitespace
        // around a reference value does not break the lookups.
        string separator = StringTable.PathSeparator();
        int index = path.LastIndexOf(separator, StringComparison.Ordinal);
        return (index < 0 ? path : path.Substring(index + separator.Length)).Trim();
    }

    /// <summary>
    /// Gathers every SDG at any depth under the owner's direct ADMIN-DATA, nested groups included.
    /// </summary>
    private static Dictionary<string, string> Sdgs(XElement owner)
    {
        // GIDs compare case-insensitively, and a later SDG with the same GID overwrites an earlier
        // one.
        Dictionary<string, string> values = new(StringComparer.OrdinalIgnoreCase);
        XElement? adminData = Child(owner, "ADMIN-DATA");
        if (adminData is null)
            return values;
        foreach (XElement sdg in Descendants(adminData, "SDG"))
        {
            string? gid = sdg.Attribute("GID")?.Value;
            if (!string.IsNullOrWhiteSpace(gid))
                values[gid!] = Child(sdg, "SD")?.Value ?? string.Empty;
        }

        return values;
    }

    /// <summary>
    /// A missing GID gives the empty string, so callers that compare against a fixed text treat it
    /// as false.
    /// </summary>
    private static string Sdg(Dictionary<string, string> sdgs, string gid) => sdgs.TryGetValue(gid, out string? value) ? value : string.Empty;

    /// <summary>
    /// Scaling values, limits and initial values, which the exporter writes in its number format:
    /// one that does not read as a number leaves the model's default.
    /// </summary>
    private static double? ScaledNumber(string? text)
        => double.TryParse(text?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : null;

    /// <summary>A number element's value; a missing element reads as zero.</summary>
    private static double Number(XElement? element, string fileName)
        => element is null ? 0 : Number(element.Value, element, fileName);

    /// <summary>
    /// NumberStyles.Float with the invariant culture accepts a sign, a decimal point and an
    /// exponent, but no thousands separators or comma decimals.
    /// </summary>
    private static double Number(string text, XElement element, string fileName)
    {
        if (double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            return value;
        // The line reported is the given element's line. For SDG values that element is the owning
        // frame or signal, not the SDG.
        int line = ((IXmlLineInfo)element).LineNumber;
        throw new FormatException(fileName + ", line " + line.ToString(CultureInfo.InvariantCulture) + ": "
                                  + element.Name.LocalName + " holds '" + text.Trim() + "', which is not a number.");
    }
}
