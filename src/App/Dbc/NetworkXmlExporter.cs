/*
 * Turns a NetworkDatabase into AUTOSAR ARXML text held in memory. ExportDatabaseToXml first drops
 * placeholder messages. It then passes the remaining frames to one builder per AR-PACKAGE. Each
 * builder derives names through SanitizeShortName from the same message and signal strings, so the
 * reference paths written in one package match the SHORT-NAMEs created in another. Signals are
 * tied to frames only by case-insensitive message-name matching. The finished tree is written
 * through an XmlWriter into a BOM-less UTF-8 string; all helpers are static and share only the
 * namespace constants and the excluded-key set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using App.Localization;
using Configuration;
using PrivoTro.Models;

namespace App.Dbc
{
    /// <summary>
    /// Exports a network database as AUTOSAR ARXML text. The cluster, frames, PDUs, signals, system
    /// signals, ECUs, base types and compu methods each get their own AR-PACKAGE.
    /// </summary>
    internal static class NetworkXmlExporter
    {
        /// <summary>
        /// Every element name is built in this namespace. It is also written as the default xmlns
        /// and as the first half of the schemaLocation pair on the root.
        /// </summary>
        private static readonly XNamespace Ns = "http://autosar.org/schema/r4.0";
        /// <summary>
        /// Supplies the xsi prefix declaration and the schemaLocation attribute name on the root
        /// element.
        /// </summary>
        private static readonly XNamespace NsXsi = "http://www.w3.org/2001/XMLSchema-instance";

        /// <summary>
        /// Mapping-parameter keys kept out of the cluster ADMIN-DATA. Lookup ignores case, and
        /// BuildAdminData trims keys before checking, so " Key " and "KEY" both count as matches.
        /// </summary>
        private static readonly HashSet<string> ExcludedParameterKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            StringTable.FirstExcludedParameterKey(),
            StringTable.SecondExcludedParameterKey()
        };

        public static string ExportDatabaseToXml(NetworkDatabase model)
        {
            // The schema file name is used twice: the version check decides the baud-rate layout
            // in BuildClusterConditional, and the name itself goes into schemaLocation.
            var schemaFileName = SchemaCatalog.GetSchemaFileName(model);
            var schemaVersion = SchemaCatalog.CheckSchemaVersion(schemaFileName);

            // The list is filtered once here and passed to every frame-dependent builder.
            // Placeholder messages, and the signals that name them, therefore never appear in any
            // package.
            var canFrames = model.Messages
                .Where(modelMessage => !IsPlaceholderMessage(modelMessage))
                .ToList();

            // A non-blank mapping parameter wins and is sanitized. Otherwise the network name is
            // used as it is, and a blank result falls back to the default bus name.
            var busName = ResolveFieldValue(model, StringTable.BusNameKey(), model.Network.NetworkName);
            if (string.IsNullOrWhiteSpace(busName))
            {
                busName = StringTable.DefaultBusName();
            }

            // An explicit channel name is only trimmed, not sanitized. Without one, the mapping
            // parameter (sanitized) or the default channel name is used.
            var channelName = string.IsNullOrWhiteSpace(model.Network.ChannelName)
                ? ResolveFieldValue(model, StringTable.ChannelNameKey(), StringTable.DefaultChannelName())
                : model.Network.ChannelName.Trim();

            var networkName = model.Network.NetworkName;

            // The builders do not call each other. Their output agrees only because each one
            // sanitizes the same model strings in the same way.
            var pkgCan = BuildCanClusterPackage(model, canFrames, busName, channelName, networkName, schemaVersion);
            var pkgFrames = BuildFramePackage(canFrames);
            var pkgPdus = BuildPduPackage(model, canFrames);
            var pkgSignals = BuildSignalPackage(model, canFrames);
            var pkgSystemSignals = BuildSystemSignalPackage(model, canFrames);
            var pkgEcu = BuildEcuPackage(model.Ecus);
            var pkgBaseTypes = BuildBaseTypePackage();
            var pkgCompuMethods = BuildCompuMethodPackage(model, canFrames);

            var packages = new List<XElement>
            {
                pkgCan,
                pkgFrames,
                pkgPdus,
                pkgSignals,
                pkgSystemSignals,
                pkgEcu,
                pkgBaseTypes,
                pkgCompuMethods
            };
            // Packages carried over from an imported ARXML are appended after the generated ones,
            // so they come last inside AR-PACKAGES.
            if (model.ArxmlPreservation != null)
            {
                packages.AddRange(ArxmlPreservationHelper.ParseExtraPackages(model.ArxmlPreservation, Ns));
            }

            // The root carries the default namespace, the xsi declaration and a schemaLocation
            // made of the namespace URI, a space and the schema file name.
            var doc = new XDocument(
                new XDeclaration("1.0", "utf-8", StringTable.XmlStandalone()),
                new XElement(Ns + "AUTOSAR",
                    new XAttribute(StringTable.XmlnsAttribute(), Ns.NamespaceName),
                    new XAttribute(XNamespace.Xmlns + "xsi", NsXsi.NamespaceName),
                    new XAttribute(NsXsi + "schemaLocation", Ns.NamespaceName + " " + schemaFileName),
                    new XElement(Ns + "AR-PACKAGES", packages)));

            // UTF8Encoding(false) writes no byte-order mark. The same encoding object later turns
            // the stream bytes back into the returned string.
            var settings = new XmlWriterSettings
            {
                Encoding = new UTF8Encoding(false),
                Indent = true,
                OmitXmlDeclaration = false
            };

            using (var ms = new MemoryStream())
            {
                // The writer is disposed before the stream is read; otherwise output still
                // buffered in the writer could be missing from ms.ToArray().
                using (var writer = XmlWriter.Create(ms, settings))
                {
                    doc.Save(writer);
                }

                return settings.Encoding.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// A message counts as a placeholder if its name contains the marker text in any case, or
        /// if it has a zero DLC together with one fixed raw identifier. A null raw identifier never
        /// equals that constant, so only the name test can match then.
        /// </summary>
        private static bool IsPlaceholderMessage(MessageModel message)
        {
            if (message.MessageName.Contains(StringTable.PlaceholderMessageMarker(), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return message.Dlc == 0 && message.DbcRawMessageId == 3221225472u;
        }

        private static XElement BuildCanClusterPackage(
            NetworkDatabase model,
            IReadOnlyList<MessageModel> frames,
            string busName,
            string channelName,
            string networkName,
            SchemaCatalog.VersionCheckResult schemaVersion)
        {
            // One physical channel holds every frame triggering and PDU triggering. The two empty
            // containers are created here and filled in the loop below.
            var channel = new XElement(Ns + "CAN-PHYSICAL-CHANNEL",
                new XAttribute("UUID", NewGuid()),
                new XElement(Ns + "SHORT-NAME", channelName),
                new XElement(Ns + "FRAME-TRIGGERINGS"),
                new XElement(Ns + StringTable.PduTriggeringsTag()));
            // Both containers are fetched back from the channel so the loop appends to the
            // elements already inside the tree.
            var frameTriggerings = channel.Element(Ns + "FRAME-TRIGGERINGS");
            var pduTriggerings = channel.Element(Ns + StringTable.PduTriggeringsTag());

            foreach (var f in frames)
            {
                // Frame, triggering and PDU names all come from the same message name. FRAME-REF
                // and the PDU reference therefore point at the elements that BuildFramePackage and
                // BuildPduPackage create under identical names.
                var frameName = SanitizeShortName(f.MessageName);
                var triggeringName = SanitizeShortName(f.MessageName);
                var pduName = SanitizeShortName(f.MessageName);
                var identifier = ResolveIdentifier(f);

                frameTriggerings.Add(new XElement(Ns + "CAN-FRAME-TRIGGERING",
                    new XAttribute("UUID", NewGuid()),
                    new XElement(Ns + "SHORT-NAME", triggeringName),
                    new XElement(Ns + "FRAME-REF",
                        new XAttribute("DEST", "CAN-FRAME"),
                        BuildPath(StringTable.FramePackagePath(), frameName)),
                    new XElement(Ns + StringTable.AddressingModeTag(), ResolveAddressingMode(f)),
                    new XElement(Ns + "IDENTIFIER", identifier)));

                pduTriggerings.Add(new XElement(Ns + StringTable.PduTriggeringTag(),
                    new XAttribute("UUID", NewGuid()),
                    new XElement(Ns + "SHORT-NAME", SanitizeShortName(triggeringName + StringTable.PduTriggeringSuffix())),
                    new XElement(Ns + StringTable.PduTriggeringPduRefTag(),
                        new XAttribute("DEST", "I-SIGNAL-I-PDU"),
                        BuildPath(StringTable.PduPackagePath(), pduName))));
            }

            // The filled channel is moved into the conditional element, whose layout depends on
            // the schema version check.
            var clusterConditional = BuildClusterConditional(model, channel, schemaVersion);

            // BuildAdminData returns null when it has nothing to write, and LINQ to XML skips null
            // content, so the cluster then has no ADMIN-DATA element.
            var canCluster = new XElement(Ns + "CAN-CLUSTER",
                new XAttribute("UUID", NewGuid()),
                new XElement(Ns + "SHORT-NAME", busName),
                BuildAdminData(model.MappingParameters, networkName),
                new XElement(Ns + "CAN-CLUSTER-VARIANTS", clusterConditional));

            return new XElement(Ns + "AR-PACKAGE",
                new XAttribute("UUID", NewGuid()),
                new XElement(Ns + "SHORT-NAME", StringTable.ClusterPackageName()),
                new XElement(Ns + "ELEMENTS", canCluster));
        }

        private static XElement BuildClusterConditional(NetworkDatabase model, XElement channel, SchemaCatalog.VersionCheckResult schemaVersion)
        {
            // A zero or negative nominal baud rate falls back to 500000.
            var baud = model.Network.NominalBaudrate > 0
                ? model.Network.NominalBaudrate
                : 500000;

            // For a compatible schema the speed is written in kbps after the channels. Integer
            // division truncates: 500000 gives 500 and 83333 gives 83. A tiny rate such as 800
            // gives 0, which Math.Max raises to 1.
            if (schemaVersion == SchemaCatalog.VersionCheckResult.Compatible)
            {
                var speedKbps = Math.Max(1, baud / 1000);
                return new XElement(Ns + StringTable.ClusterConditionalTag(),
                    new XElement(Ns + StringTable.PhysicalChannelsTag(), channel),
                    new XElement(Ns + StringTable.SpeedTag(), speedKbps));
            }

            // Otherwise the baud rate is written as given, before the channels, and a data-phase
            // rate is appended only when it is positive.
            var conditional = new XElement(Ns + StringTable.ClusterConditionalTag(),
                new XElement(Ns + "BAUDRATE", baud),
                new XElement(Ns + StringTable.PhysicalChannelsTag(), channel));
            if (model.Network.DataBaudrate > 0)
            {
                conditional.Add(new XElement(Ns + StringTable.FdBaudrateTag(), model.Network.DataBaudrate));
            }

            return conditional;
        }

        /// <summary>
        /// Creates one CAN-FRAME per kept message. Each frame has a single PDU-to-frame mapping at
        /// start position 0 to the PDU of the same name. FRAME-LENGTH is the stored DLC value,
        /// written without conversion.
        /// </summary>
        private static XElement BuildFramePackage(IReadOnlyList<MessageModel> frames)
        {
            var frameElements = new List<XElement>();
            foreach (var f in frames)
            {
                var frameName = SanitizeShortName(f.MessageName);
                var pduName = SanitizeShortName(f.MessageName);

                var frameEl = new XElement(Ns + "CAN-FRAME",
                    new XAttribute("UUID", NewGuid()),
                    new XElement(Ns + "SHORT-NAME", frameName));
                // A description element appears only for non-blank text, so frames without one
                // have no DESC.
                if (!string.IsNullOrWhiteSpace(f.Description))
                {
                    frameEl.Add(BuildDescription(f.Description));
                }

                // Message admin data is added to every frame, even when all its fields are empty.
                frameEl.Add(BuildMessageAdminData(f));
                frameEl.Add(new XElement(Ns + "FRAME-LENGTH", f.Dlc));
                frameEl.Add(new XElement(Ns + StringTable.PduToFrameMappingsTag(),
                    new XElement(Ns + StringTable.PduToFrameMappingTag(),
                        new XAttribute("UUID", NewGuid()),
                        new XElement(Ns + "SHORT-NAME", pduName),
                        new XElement(Ns + StringTable.FramePduRefTag(),
                            new XAttribute("DEST", "I-SIGNAL-I-PDU"),
                            BuildPath(StringTable.PduPackagePath(), pduName)),
                        new XElement(Ns + StringTable.StartPositionTag(), 0))));

                frameElements.Add(frameEl);
            }

            return new XElement(Ns + "AR-PACKAGE",
                new XAttribute("UUID", NewGuid()),
                new XElement(Ns + "SHORT-NAME", StringTable.FramePackageName()),
                new XElement(Ns + "ELEMENTS", frameElements));
        }

        /// <summary>
        /// Creates one I-SIGNAL-I-PDU per kept frame, with the DLC as its length and a mapping for
        /// every signal whose message name matches ignoring case. Model.Signals is scanned once per
        /// frame.
        /// </summary>
        private static XElement BuildPduPackage(NetworkDatabase model, IReadOnlyList<MessageModel> frames)
        {
            var pduElements = new List<XElement>();
            foreach (var message in frames)
            {
                var pduName = SanitizeShortName(message.MessageName);
                var pdu = new XElement(Ns + "I-SIGNAL-I-PDU",
                    new XAttribute("UUID", NewGuid()),
                    new XElement(Ns + "SHORT-NAME", pduName),
                    new XElement(Ns + StringTable.LengthTag(), message.Dlc),
                    new XElement(Ns + StringTable.SignalMappingsTag()));
                // The container is fetched back so the mappings are appended inside the PDU
                // already built.
                var mappings = pdu.Element(Ns + StringTable.SignalMappingsTag());

                foreach (var sig in model.Signals.Where(s => s.MessageName.Equals(message.MessageName, StringComparison.OrdinalIgnoreCase)))
                {
                    var signalName = SanitizeShortName(sig.SignalName);
                    // The reference target uses the same sanitized signal name as
                    // BuildSignalPackage. The start position is the model's StartBit, written
                    // unchanged.
                    mappings.Add(new XElement(Ns + "I-SIGNAL-TO-I-PDU-MAPPING",
                        new XAttribute("UUID", NewGuid()),
                        new XElement(Ns + "SHORT-NAME", signalName),
                        new XElement(Ns + StringTable.SignalRefTag(),
                            new XAttribute("DEST", StringTable.SignalTag()),
                            BuildPath(StringTable.SignalPackagePath(), signalName)),
                        new XElement(Ns + "PACKING-BYTE-ORDER", ResolveByteOrder(sig.ByteOrder)),
                        new XElement(Ns + StringTable.StartPositionTag(), sig.StartBit)));
                }

                // Added after the loop, so the unused-bit pattern comes after the signal mappings.
                pdu.Add(new XElement(Ns + StringTable.UnusedBitPatternTag(), 0));
                pduElements.Add(pdu);
            }

            return new XElement(Ns + "AR-PACKAGE",
                new XAttribute("UUID", NewGuid()),
                new XElement(Ns + "SHORT-NAME", StringTable.PduPackageName()),
                new XElement(Ns + "ELEMENTS", pduElements));
        }

        /// <summary>
        /// Emits one signal element per signal whose message was kept. Each element refers to a
        /// base type, to a compu method when the signal is scaled, and to the system signal of the
        /// same name.
        /// </summary>
        private static XElement BuildSignalPackage(NetworkDatabase model, IReadOnlyList<MessageModel> frames)
        {
            // The case-insensitive set makes signal-to-message matching agree with the comparison
            // in BuildPduPackage.
            var messageNames = new HashSet<string>(frames.Select(f => f.MessageName), StringComparer.OrdinalIgnoreCase);
            var signalElements = new List<XElement>();
            foreach (var sig in model.Signals.Where(s => messageNames.Contains(s.MessageName)))
            {
                var signalName = SanitizeShortName(sig.SignalName);
                var baseTypeName = GetBaseTypeName(sig);

                var signalEl = new XElement(Ns + StringTable.SignalTag(),
                    new XAttribute("UUID", NewGuid()),
                    new XElement(Ns + "SHORT-NAME", signalName));
                if (!string.IsNullOrWhiteSpace(sig.Description))
                {
                    signalEl.Add(BuildDescription(sig.Description));
                }

                signalEl.Add(BuildSignalAdminData(sig));
                signalEl.Add(new XElement(Ns + StringTable.DataTypePolicyTag(), StringTable.DataTypePolicyValue()));
                // An initial value of exactly 0 is not written. Any other value is written,
                // however small, for example 1e-300.
                if (sig.InitialValue != 0d)
                {
                    signalEl.Add(new XElement(Ns + StringTable.InitValueTag(),
                        new XElement(Ns + StringTable.NumericalValueTag(),
                            new XElement(Ns + StringTable.ValueTag(), FormatDouble(sig.InitialValue)))));
                }

                // The length is the model's bit length, independent of the base type width: a
                // 12-bit signal gets length 12 and the 16-bit base type.
                signalEl.Add(new XElement(Ns + StringTable.LengthTag(), sig.BitLength));
                signalEl.Add(BuildNetworkRepresentationProps(sig, baseTypeName));
                signalEl.Add(new XElement(Ns + StringTable.SystemSignalRefTag(),
                    new XAttribute("DEST", StringTable.SystemSignalTag()),
                    BuildPath(StringTable.SystemSignalPackagePath(), signalName)));
                signalElements.Add(signalEl);
            }

            return new XElement(Ns + "AR-PACKAGE",
                new XAttribute("UUID", NewGuid()),
                new XElement(Ns + "SHORT-NAME", StringTable.SignalPackageName()),
                new XElement(Ns + "ELEMENTS", signalElements));
        }

        /// <summary>
        /// Uses the same message filter and the same name sanitizing as BuildSignalPackage, so
        /// every system-signal reference written there has a matching element here.
        /// </summary>
        private static XElement BuildSystemSignalPackage(NetworkDatabase model, IReadOnlyList<MessageModel> frames)
        {
            var messageNames = new HashSet<string>(frames.Select(f => f.MessageName), StringComparer.OrdinalIgnoreCase);
            var systemSignalElements = model.Signals
                .Where(s => messageNames.Contains(s.MessageName))
                .Select(s => new XElement(Ns + StringTable.SystemSignalTag(),
                    new XAttribute("UUID", NewGuid()),
                    new XElement(Ns + "SHORT-NAME", SanitizeShortName(s.SignalName))))
                .ToList();

            return new XElement(Ns + "AR-PACKAGE",
                new XAttribute("UUID", NewGuid()),
                new XElement(Ns + "SHORT-NAME", StringTable.SystemSignalPackageName()),
                new XElement(Ns + "ELEMENTS", systemSignalElements));
        }

        private static XElement BuildEcuPackage(IEnumerable<EcuModel> ecus)
        {
            // ECUs with a blank name are skipped. Descriptions are written inline in the same
            // DESC/L-2 layout that BuildDescription produces.
            var ecuElements = ecus.Where(e => !string.IsNullOrWhiteSpace(e.EcuName)).Select(e =>
            {
                var ecuEl = new XElement(Ns + StringTable.EcuInstanceTag(),
                    new XAttribute("UUID", NewGuid()),
                    new XElement(Ns + "SHORT-NAME", SanitizeShortName(e.EcuName)));

                if (!string.IsNullOrWhiteSpace(e.Description))
                {
                    ecuEl.Add(new XElement(Ns + "DESC",
                        new XElement(Ns + "L-2", new XAttribute("L", StringTable.DescriptionLanguage()), e.Description)));
                }

                return ecuEl;
            }).ToList();

            return new XElement(Ns + "AR-PACKAGE",
                new XAttribute("UUID", NewGuid()),
                new XElement(Ns + "SHORT-NAME", StringTable.EcuPackageName()),
                new XElement(Ns + "ELEMENTS", ecuElements));
        }

        /// <summary>
        /// A compu method is built only for signals HasScaling accepts.
        /// BuildNetworkRepresentationProps applies the same test before adding its reference, so
        /// each reference has a target.
        /// </summary>
        private static XElement BuildCompuMethodPackage(NetworkDatabase model, IReadOnlyList<MessageModel> frames)
        {
            var messageNames = new HashSet<string>(frames.Select(f => f.MessageName), StringComparer.OrdinalIgnoreCase);
            var messageSignals = model.Signals.Where(s => messageNames.Contains(s.MessageName));
            var compuMethodElements = messageSignals
                .Where(HasScaling)
                .Select(BuildCompuMethod)
                .ToList();

            return new XElement(Ns + "AR-PACKAGE",
                new XAttribute("UUID", NewGuid()),
                new XElement(Ns + "SHORT-NAME", StringTable.CompuMethodPackageName()),
                new XElement(Ns + "ELEMENTS", compuMethodElements));
        }

        /// <summary>
        /// A non-empty value table always counts as scaling. Otherwise factor and offset are
        /// compared with a 1e-12 tolerance: factor 1.0000000000001 with offset 0 counts as
        /// unscaled, while factor 0.5 or offset -40 counts as scaled.
        /// </summary>
        private static bool HasScaling(SignalModel signal)
        {
            var valueTable = signal.ValueTable;
            if (valueTable != null && valueTable.Count > 0)
            {
                return true;
            }

            return Math.Abs(signal.Factor - 1d) > 1e-12 || Math.Abs(signal.Offset) > 1e-12;
        }

        /// <summary>
        /// Appends the suffix before sanitizing, so BuildCompuMethod and the reference in
        /// BuildNetworkRepresentationProps produce the same string for the same signal.
        /// </summary>
        private static string GetCompuMethodName(SignalModel signal)
            => SanitizeShortName(signal.SignalName + StringTable.CompuMethodSuffix());

        /// <summary>
        /// Produces either a text table or a single rational scale, depending on whether the signal
        /// has value-table entries.
        /// </summary>
        private static XElement BuildCompuMethod(SignalModel signal)
        {
            var compuMethodName = GetCompuMethodName(signal);
            var compuMethod = new XElement(Ns + "COMPU-METHOD",
                new XAttribute("UUID", NewGuid()),
                new XElement(Ns + "SHORT-NAME", compuMethodName),
                new XElement(Ns + "CATEGORY", GetCompuCategory(signal)));

            var valueTable = signal.ValueTable;
            if (valueTable != null && valueTable.Count > 0)
            {
                // Each entry becomes a point scale whose lower and upper limits both equal the
                // key, sorted ascending. For {1:"On", 0:"Off"}, the scale for 0 comes first. A
                // null text becomes an empty VT.
                var scales = signal.ValueTable
                    .OrderBy(entry => entry.Key)
                    .Select(entry => new XElement(Ns + "COMPU-SCALE",
                        BuildLimit("LOWER-LIMIT", entry.Key),
                        BuildLimit("UPPER-LIMIT", entry.Key),
                        new XElement(Ns + "COMPU-CONST",
                            new XElement(Ns + "VT", entry.Value ?? string.Empty))))
                    .ToList();
                compuMethod.Add(new XElement(Ns + "COMPU-INTERNAL-TO-PHYS",
                    new XElement(Ns + "COMPU-SCALES", scales)));
            }
            else
            {
                // Without a value table, one scale holds the numerator coefficients offset and
                // then factor, over a fixed denominator. With factor 0.1 and offset -40 the
                // numerator is -40 + 0.1 × raw, so raw 500 gives 10 before division. A missing
                // minimum or maximum is written as 0.
                compuMethod.Add(new XElement(Ns + "COMPU-INTERNAL-TO-PHYS",
                    new XElement(Ns + "COMPU-SCALES",
                        new XElement(Ns + "COMPU-SCALE",
                            BuildLimit("LOWER-LIMIT", signal.Minimum.GetValueOrDefault()),
                            BuildLimit("UPPER-LIMIT", signal.Maximum.GetValueOrDefault()),
                            new XElement(Ns + StringTable.CompuRationalCoeffsTag(),
                                new XElement(Ns + StringTable.CompuNumeratorTag(),
                                    new XElement(Ns + StringTable.CoefficientTag(), FormatDouble(signal.Offset)),
                                    new XElement(Ns + StringTable.CoefficientTag(), FormatDouble(signal.Factor))),
                                new XElement(Ns + StringTable.CompuDenominatorTag(),
                                    new XElement(Ns + StringTable.CoefficientTag(), StringTable.DenominatorValue())))))));
            }

            return compuMethod;
        }

        /// <summary>
        /// The value table is checked first and gives TEXTTABLE. Otherwise a factor at least 1e-12
        /// away from 1, or an offset at least 1e-12 away from 0, selects the linear category;
        /// anything else is identical.
        /// </summary>
        private static string GetCompuCategory(SignalModel signal)
        {
            var valueTable = signal.ValueTable;
            if (valueTable != null && valueTable.Count > 0)
            {
                return "TEXTTABLE";
            }

            if (!(Math.Abs(signal.Factor - 1d) < 1e-12) || !(Math.Abs(signal.Offset) < 1e-12))
            {
                return StringTable.LinearCategory();
            }

            return StringTable.IdenticalCategory();
        }

        /// <summary>
        /// The base types are fixed and do not depend on the model. GetBaseTypeName picks among the
        /// signed and unsigned 8-, 16- and 32-bit names, which must equal the names emitted here
        /// for the references to resolve.
        /// </summary>
        private static XElement BuildBaseTypePackage()
        {
            return new XElement(Ns + "AR-PACKAGE",
                new XAttribute("UUID", NewGuid()),
                new XElement(Ns + "SHORT-NAME", StringTable.BaseTypePackageName()),
                new XElement(Ns + "ELEMENTS",
                    BuildBaseType(StringTable.Uint8Name(), 8, StringTable.UnsignedEncoding()),
                    BuildBaseType(StringTable.Uint16Name(), 16, StringTable.UnsignedEncoding()),
                    BuildBaseType(StringTable.Uint32Name(), 32, StringTable.UnsignedEncoding()),
                    BuildBaseType(StringTable.Sint8Name(), 8, StringTable.SignedEncoding()),
                    BuildBaseType(StringTable.Sint16Name(), 16, StringTable.SignedEncoding()),
                    BuildBaseType(StringTable.Sint32Name(), 32, StringTable.SignedEncoding()),
                    BuildBaseType(StringTable.Float32Name(), 32, StringTable.FloatEncoding()),
                    BuildBaseType(StringTable.AuxiliaryBaseTypeName(), 8, StringTable.AuxiliaryBaseTypeEncoding())));
        }

        /// <summary>
        /// Every base type is written as fixed-length, with its size in bits.
        /// </summary>
        private static XElement BuildBaseType(string name, int size, string encoding)
        {
            return new XElement(Ns + "SW-BASE-TYPE",
                new XAttribute("UUID", NewGuid()),
                new XElement(Ns + "SHORT-NAME", name),
                new XElement(Ns + "CATEGORY", "FIXED_LENGTH"),
                new XElement(Ns + "BASE-TYPE-SIZE", size),
                new XElement(Ns + "BASE-TYPE-ENCODING", encoding));
        }

        /// <summary>
        /// A non-blank network name comes first. Then come the parameters with a non-blank key
        /// outside the excluded set, sorted by key ignoring case, each as an SDG whose GID is the
        /// sanitized key. Keys that sanitize to empty are dropped, and null is returned when
        /// nothing remains.
        /// </summary>
        private static XElement BuildAdminData(Dictionary<string, string> parameters, string networkName)
        {
            var sdgs = new List<XElement>();
            if (!string.IsNullOrWhiteSpace(networkName))
            {
                sdgs.Add(new XElement(Ns + "SDG",
                    new XAttribute("GID", StringTable.NetworkNameGid()),
                    new XElement(Ns + "SD", networkName)));
            }

            var orderedParameters = parameters
                .Where(p => !string.IsNullOrWhiteSpace(p.Key))
                .Where(p => !ExcludedParameterKeys.Contains(p.Key.Trim()))
                .OrderBy(p => p.Key, StringComparer.OrdinalIgnoreCase);
            foreach (var parameter in orderedParameters)
            {
                var gid = SanitizeGid(parameter.Key.Trim());
                if (!string.IsNullOrWhiteSpace(gid))
                {
                    sdgs.Add(new XElement(Ns + "SDG",
                        new XAttribute("GID", gid),
                        new XElement(Ns + "SD", parameter.Value ?? string.Empty)));
                }
            }

            if (sdgs.Count == 0)
            {
                return null;
            }

            return new XElement(Ns + "ADMIN-DATA", new XElement(Ns + "SDGS", sdgs));
        }

        /// <summary>
        /// Keeps letters, digits, '-', '.' and '_', turns other characters into '_' and trims
        /// underscores from both ends. " 1st key! " becomes "1st_key", which starts with a digit
        /// and so gets the CachedText721 prefix. "***" becomes empty and is skipped by the caller.
        /// </summary>
        private static string SanitizeGid(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return string.Empty;
            }

            var sanitized = new string(key.Trim()
                .Select(ch => char.IsLetterOrDigit(ch) || ch == '-' || ch == '.' || ch == '_' ? ch : '_')
                .ToArray()).Trim('_');
            if (sanitized.Length == 0)
            {
                return string.Empty;
            }

            if (!char.IsLetter(sanitized[0]) && sanitized[0] != '_')
            {
                sanitized = StringTable.CachedText721() + sanitized;
            }

            return sanitized;
        }

        /// <summary>
        /// Always writes the same five SDGs in a fixed order. Null text fields become empty SD
        /// values, and the cycle time uses invariant formatting, so 100 is written as "100" in any
        /// locale.
        /// </summary>
        private static XElement BuildMessageAdminData(MessageModel message)
        {
            var sdgs = new List<XElement>
            {
                new XElement(Ns + "SDG",
                    new XAttribute("GID", StringTable.TransmitterGid()),
                    new XElement(Ns + "SD", message.TransmitterEcu ?? string.Empty)),
                new XElement(Ns + "SDG",
                    new XAttribute("GID", StringTable.SendTypeGid()),
                    new XElement(Ns + "SD", message.SendType ?? string.Empty)),
                new XElement(Ns + "SDG",
                    new XAttribute("GID", StringTable.CycleTimeGid()),
                    new XElement(Ns + "SD", message.CycleTime.ToString(CultureInfo.InvariantCulture))),
                new XElement(Ns + "SDG",
                    new XAttribute("GID", StringTable.FrameFormatGid()),
                    new XElement(Ns + "SD", message.FrameFormat ?? string.Empty)),
                new XElement(Ns + "SDG",
                    new XAttribute("GID", StringTable.CanFdGid()),
                    new XElement(Ns + "SD", message.IsCanFd ? StringTable.TrueText() : StringTable.FalseText()))
            };

            return new XElement(Ns + "ADMIN-DATA", new XElement(Ns + "SDGS", sdgs));
        }

        /// <summary>
        /// Writes eight fixed SDGs in order and then adds optional ones. A missing minimum or
        /// maximum is written as 0 through GetValueOrDefault.
        /// </summary>
        private static XElement BuildSignalAdminData(SignalModel signal)
        {
            var sdgs = new List<XElement>
            {
                new XElement(Ns + "SDG",
                    new XAttribute("GID", StringTable.FactorGid()),
                    new XElement(Ns + "SD", FormatDouble(signal.Factor))),
                new XElement(Ns + "SDG",
                    new XAttribute("GID", StringTable.OffsetGid()),
                    new XElement(Ns + "SD", FormatDouble(signal.Offset))),
                new XElement(Ns + "SDG",
                    new XAttribute("GID", StringTable.MinimumGid()),
                    new XElement(Ns + "SD", FormatDouble(signal.Minimum.GetValueOrDefault()))),
                new XElement(Ns + "SDG",
                    new XAttribute("GID", StringTable.MaximumGid()),
                    new XElement(Ns + "SD", FormatDouble(signal.Maximum.GetValueOrDefault()))),
                new XElement(Ns + "SDG",
                    new XAttribute("GID", StringTable.UnitGid()),
                    new XElement(Ns + "SD", signal.Unit ?? string.Empty)),
                new XElement(Ns + "SDG",
                    new XAttribute("GID", StringTable.ByteOrderGid()),
                    new XElement(Ns + "SD", signal.ByteOrder ?? string.Empty)),
                new XElement(Ns + "SDG",
                    new XAttribute("GID", StringTable.SignedGid()),
                    new XElement(Ns + "SD", signal.IsSigned ? StringTable.TrueText() : StringTable.FalseText())),
                new XElement(Ns + "SDG",
                    new XAttribute("GID", StringTable.ReceiverGid()),
                    new XElement(Ns + "SD", signal.ReceiverEcu ?? string.Empty))
            };

            // The multiplex value is written only when multiplexing text is present; a value
            // without that text is left out.
            if (!string.IsNullOrWhiteSpace(signal.Multiplexing))
            {
                sdgs.Add(new XElement(Ns + "SDG",
                    new XAttribute("GID", StringTable.MultiplexingGid()),
                    new XElement(Ns + "SD", signal.Multiplexing)));
                if (signal.MultiplexValue.HasValue)
                {
                    sdgs.Add(new XElement(Ns + "SDG",
                        new XAttribute("GID", StringTable.MultiplexValueGid()),
                        new XElement(Ns + "SD", signal.MultiplexValue.Value.ToString(CultureInfo.InvariantCulture))));
                }
            }

            var valueTable = signal.ValueTable;
            // The value table is flattened into one SD, sorted by key. {1:"On", 0:"Off"} gives
            // "0", entry separator, "Off", table separator, "1", entry separator, "On"; a null
            // text yields nothing after its entry separator.
            if (valueTable != null && valueTable.Count > 0)
            {
                var valueTableText = string.Join(StringTable.ValueTableSeparator(), signal.ValueTable
                    .OrderBy(entry => entry.Key)
                    .Select(entry => $"{entry.Key}{StringTable.ValueEntrySeparator()}{entry.Value}"));
                sdgs.Add(new XElement(Ns + "SDG",
                    new XAttribute("GID", StringTable.ValueTableGid()),
                    new XElement(Ns + "SD", valueTableText)));
            }

            return new XElement(Ns + "ADMIN-DATA", new XElement(Ns + "SDGS", sdgs));
        }

        /// <summary>
        /// Wraps the text in a DESC holding a single L-2 element in the configured language.
        /// </summary>
        private static XElement BuildDescription(string description)
        {
            return new XElement(Ns + "DESC",
                new XElement(Ns + "L-2", new XAttribute("L", StringTable.DescriptionLanguage()), description));
        }

        /// <summary>
        /// Only a case-insensitive match with the configured name gives the matched packing order.
        /// Null, empty or any other text gets the default order.
        /// </summary>
        private static string ResolveByteOrder(string byteOrder)
        {
            if (!string.Equals(byteOrder, StringTable.ByteOrderMatchName(), StringComparison.OrdinalIgnoreCase))
            {
                return StringTable.DefaultPackingOrder();
            }

            return StringTable.MatchedPackingOrder();
        }

        /// <summary>
        /// A matching frame format gives extended addressing. So does a raw identifier above 2047:
        /// 2048 is extended, 2047 is standard. A null raw identifier makes the comparison false and
        /// falls through to the standard mode.
        /// </summary>
        private static string ResolveAddressingMode(MessageModel message)
        {
            if (string.Equals(message.FrameFormat, StringTable.ExtendedFrameFormat(), StringComparison.OrdinalIgnoreCase))
            {
                return StringTable.ExtendedAddressingMode();
            }

            if (message.DbcRawMessageId > 2047u)
            {
                return StringTable.ExtendedAddressingMode();
            }

            return StringTable.StandardAddressingMode();
        }

        /// <summary>
        /// A raw identifier up to 2047 is returned as is. Larger ones are ANDed with 536870911:
        /// 2048 stays 2048, and 2147483904 becomes 256. A missing or zero raw identifier falls back
        /// to CanId.
        /// </summary>
        private static uint ResolveIdentifier(MessageModel message)
        {
            var rawId = message.DbcRawMessageId;
            if (rawId.HasValue && rawId.Value > 0u)
            {
                return rawId.Value <= 2047u
                    ? rawId.Value
                    : rawId.Value & 536870911u;
            }

            return message.CanId;
        }

        /// <summary>
        /// Always refers to the base type. A compu-method reference is added only when HasScaling
        /// is true, and GetCompuMethodName makes it match the element built in
        /// BuildCompuMethodPackage.
        /// </summary>
        private static XElement BuildNetworkRepresentationProps(SignalModel signal, string baseTypeName)
        {
            var conditional = new XElement(Ns + StringTable.PropsConditionalTag(),
                new XElement(Ns + StringTable.BaseTypeRefTag(),
                    new XAttribute("DEST", "SW-BASE-TYPE"),
                    BuildPath(StringTable.BaseTypePackagePath(), baseTypeName)));
            if (HasScaling(signal))
            {
                conditional.Add(new XElement(Ns + StringTable.CompuMethodRefTag(),
                    new XAttribute("DEST", "COMPU-METHOD"),
                    BuildPath(StringTable.CompuMethodPackagePath(), GetCompuMethodName(signal))));
            }

            return new XElement(Ns + StringTable.NetworkRepresentationPropsTag(),
                new XElement(Ns + StringTable.PropsVariantsTag(), conditional));
        }

        /// <summary>
        /// Both limits are written as closed intervals, and the value passes through FormatDouble
        /// so its text does not depend on the current culture.
        /// </summary>
        private static XElement BuildLimit(string tag, double value)
        {
            return new XElement(Ns + tag,
                new XAttribute("INTERVAL-TYPE", "CLOSED"),
                FormatDouble(value));
        }

        /// <summary>
        /// Width is chosen by bit length and signedness by IsSigned. Up to 8 bits gives the 8-bit
        /// type, 9 to 16 the 16-bit type, above 16 the 32-bit type. A 12-bit unsigned signal gets
        /// the 16-bit unsigned name, a 40-bit signal still gets a 32-bit name, and a length of 0
        /// gets the 8-bit name.
        /// </summary>
        private static string GetBaseTypeName(SignalModel signal)
        {
            if (signal.IsSigned)
            {
                if (signal.BitLength <= 8)
                {
                    return StringTable.Sint8Name();
                }

                return signal.BitLength > 16 ? StringTable.Sint32Name() : StringTable.Sint16Name();
            }

            if (signal.BitLength <= 8)
            {
                return StringTable.Uint8Name();
            }

            return signal.BitLength > 16 ? StringTable.Uint32Name() : StringTable.Uint16Name();
        }

        /// <summary>
        /// A found, non-blank value is trimmed and sanitized. A missing or blank value returns the
        /// fallback exactly as passed, without sanitizing.
        /// </summary>
        private static string ResolveFieldValue(NetworkDatabase model, string key, string fallback)
        {
            if (!model.MappingParameters.TryGetValue(key, out var value) || string.IsNullOrWhiteSpace(value))
            {
                return fallback;
            }

            return SanitizeShortName(value.Trim());
        }

        /// <summary>
        /// Letters and digits are kept. Any run of other characters after the first kept one
        /// becomes a single '_', and leading ones are dropped. "  Engine-Speed (rpm) " becomes
        /// "Engine_Speed_rpm_"; the trailing '_' comes from the final pending separator.
        /// </summary>
        private static string SanitizeShortName(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                return StringTable.DefaultShortName();
            }

            var builder = new StringBuilder(raw.Length);
            var pendingSeparator = false;
            foreach (var ch in raw)
            {
                if (char.IsLetter(ch) || char.IsDigit(ch))
                {
                    if (pendingSeparator)
                    {
                        builder.Append('_');
                        pendingSeparator = false;
                    }

                    builder.Append(ch);
                }
                else if (builder.Length > 0)
                {
                    pendingSeparator = true;
                }
            }

            if (pendingSeparator)
            {
                builder.Append('_');
            }

            var result = builder.ToString();
            // Input made only of separators, such as "--", yields an empty builder and the default
            // name.
            if (result.Length == 0)
            {
                return StringTable.DefaultShortName();
            }

            // A result starting with a digit gets the prefix, so "3Door" becomes the prefix
            // followed by "3Door".
            if (!char.IsLetter(result[0]))
            {
                result = StringTable.ShortNamePrefix() + result.TrimStart('_');
            }

            // The result is cut to 128 characters, and trailing underscores exposed by the cut are
            // removed. If nothing is left, the default name is returned.
            if (result.Length > 128)
            {
                result = result.Substring(0, 128).TrimEnd('_');
            }

            return string.IsNullOrEmpty(result) ? StringTable.DefaultShortName() : result;
        }

        /// <summary>
        /// Plain concatenation without checks, so a reference resolves only if the package path
        /// matches where the named element was actually placed.
        /// </summary>
        private static string BuildPath(string packagePath, string shortName)
            => packagePath + StringTable.PathSeparator() + shortName;

        /// <summary>
        /// Each call returns a new random UUID, so exporting the same model twice gives different
        /// UUID attributes.
        /// </summary>
        private static string NewGuid()
            => Guid.NewGuid().ToString();

        /// <summary>
        /// The invariant culture keeps '.' as the decimal separator, so 0.1 is never written as
        /// "0,1" under a locale that uses commas.
        /// </summary>
        private static string FormatDouble(double value)
            => value.ToString(StringTable.NumberFormat(), CultureInfo.InvariantCulture);
    }
}
