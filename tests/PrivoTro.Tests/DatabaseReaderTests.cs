/*
 * Checks the loading of a DBC network file into the shared database model and writing it back out.
 * The main test loads one DBC text through the project's network controller and checks ECUs,
 * frames, signals and multiplexing. It also checks the preserved raw DBC sections and the quoted
 * comments the serializer writes. Other tests check the parse error messages, an XML export read
 * back by the XML reader, and how a broken schema file is reported.
 */
using App.Localization;
using App.Dialogs;
using App.Dbc;
using Configuration;
using PrivoTro.Models;

namespace PrivoTro.Tests;

public class DatabaseReaderTests
{
    /// <summary>
    /// The DBC covers many keywords at once: value tables, an extended-ID frame, a 64-byte frame,
    /// multiplexing, attribute definitions and defaults, relation attributes, environment
    /// variables, signal groups, float value types and extended multiplexing. The Speed comment
    /// deliberately spans two lines.
    /// </summary>
    private const string Dbc = """
        VERSION ""

        NS_ :
            CM_
            BA_DEF_

        BS_:

        BU_: Engine Gateway
        VAL_TABLE_ OnOff 1 "On" 0 "Off" ;

        BO_ 256 EngineData: 8 Engine
         SG_ Speed : 0|16@1+ (0.1,-40) [-40|6513.5] "km/h" Gateway,Vector__XXX
         SG_ Temp : 23|8@0- (1,0) [-128|127] "degC" Gateway

        BO_ 2566848768 Diag: 8 Gateway
         SG_ Mode M : 0|8@1+ (1,0) [0|255] "" Engine
         SG_ Level m1 : 8|8@1+ (1,0) [0|255] "" Engine
         SG_ Fault m2 : 8|16@1+ (1,0) [0|65535] "" Engine

        BO_ 512 Status: 64 Engine
         SG_ Ratio : 0|32@1- (1,0) [0|0] "" Vector__XXX

        BO_TX_BU_ 512 : Engine,Gateway;
        EV_ Ignition : 0 [0|1] "" 0 1 DUMMY_NODE_VECTOR0 Vector__XXX;
        SIG_GROUP_ 256 Drive 1 : Speed Temp;
        CM_ BU_ Engine "Engine control unit";
        CM_ BO_ 256 "Engine state";
        CM_ SG_ 256 Speed "Vehicle
        speed";
        CM_ EV_ Ignition "Key position";
        BA_DEF_ BO_ "GenMsgCycleTime" INT 0 10000;
        BA_DEF_ BO_ "GenMsgSendType" ENUM "Cyclic","Event";
        BA_DEF_ BO_ "VFrameFormat" ENUM "StandardCAN","ExtendedCAN","reserved","J1939PG","reserved","reserved","reserved","reserved","reserved","reserved","reserved","reserved","reserved","reserved","StandardCAN_FD","ExtendedCAN_FD";
        BA_DEF_ SG_ "GenSigStartValue" FLOAT 0 100000;
        BA_DEF_  "DBName" STRING ;
        BA_DEF_REL_ BU_SG_REL_ "GenSigTimeout" INT 0 1000;
        BA_DEF_DEF_ "GenMsgSendType" "Cyclic";
        BA_DEF_DEF_ "GenMsgCycleTime" 0;
        BA_DEF_DEF_REL_ "GenSigTimeout" 0;
        BA_ "DBName" "Powertrain";
        BA_ "GenMsgCycleTime" BO_ 256 100;
        BA_ "GenMsgSendType" BO_ 2566848768 1;
        BA_ "VFrameFormat" BO_ 512 14;
        BA_ "GenSigStartValue" SG_ 256 Temp 20;
        BA_REL_ "GenSigTimeout" BU_SG_REL_ Gateway SG_ 256 Speed 500;
        VAL_ 2566848768 Mode 1 "Level" 2 "Fault" ;
        VAL_ 512 Ratio 4294967295 "Invalid" 0 "Zero" ;
        SIG_VALTYPE_ 512 Ratio : 1;
        SG_MUL_VAL_ 2566848768 Fault Mode 2-3, 5-5;
        """;

    [Fact]
    public void DbcFillsTheModelAndWhatTheExporterWritesBack()
    {
        // As the Generation tab's Reload loads it: the network controller, then the loader by extension.
        string folder = GenerationTestData.NewTempDir();
        ProjectContext context = new(Path.Combine(folder, "settings.json"));
        context.NetworkDatabase.SourceFilePath = Path.Combine(folder, "net" + StringTable.frl());
        File.WriteAllText(context.NetworkDatabase.SourceFilePath, Dbc);
        context.NetworkDatabase.Load();
        // After a successful Load the controller's Database is non-null, which is why the
        // null-forgiving operator is used here.
        NetworkDatabase db = context.NetworkDatabase.Database!;

        // The network name comes from the global BA_ "DBName" attribute, not from the file name.
        Assert.Equal("Powertrain", db.Network.NetworkName);
        Assert.Equal(new[] { "Engine", "Gateway" }, db.Ecus.Select(e => e.EcuName));
        Assert.Equal("Engine control unit", db.Ecus[0].Description);
        Assert.Equal(new[] { "EngineData", "Diag", "Status" }, db.Messages.Select(m => m.MessageName));

        MessageModel engine = db.Messages[0], diag = db.Messages[1], status = db.Messages[2];
        // EngineData gets 100 from its own BA_ line. Its send type falls back to the BA_DEF_DEF_
        // default "Cyclic", which is enum index 0.
        Assert.Equal(("Engine state", 100, "Cyclic", 0), (engine.Description, engine.CycleTime, engine.SendType, engine.GenMsgSendTypeIndex));
        // In DBC files a raw ID with the top bit set marks an extended frame: 2566848768 is
        // 0x98FF0100, and clearing 0x80000000 gives 0x18FF0100. The raw value is kept as well so
        // it can be written back. BA_ value 1 picks the second GenMsgSendType label, "Event".
        Assert.Equal((0x18FF0100u, 2566848768u, "Extended", "Event"), (diag.CanId, diag.DbcRawMessageId, diag.FrameFormat, diag.SendType));
        // VFrameFormat 14 selects the fifteenth label, "StandardCAN_FD", so the frame is a
        // standard-ID CAN FD frame and its DLC of 64 is taken as it stands.
        Assert.Equal((512u, "Standard", true, 64), (status.CanId, status.FrameFormat, status.IsCanFd, status.Dlc));
        // BO_TX_BU_ lists every transmitting node, including the BO_ line's own Engine.
        Assert.Equal(new[] { "Engine", "Gateway" }, status.AdditionalSenders);

        SignalModel speed = db.Signals.Single(s => s.SignalName == "Speed");
        // "@1+" gives little-endian and unsigned. The receiver list "Gateway,Vector__XXX" reduces
        // to Gateway because Vector__XXX is the DBC placeholder for no node.
        Assert.Equal((0, 16, "LittleEndian", false, 0.1, -40d, 6513.5, "km/h", "Gateway"),
            (speed.StartBit, speed.BitLength, speed.ByteOrder, speed.IsSigned, speed.Factor, speed.Offset, speed.Maximum, speed.Unit, speed.ReceiverEcu));
        // The CM_ string keeps its line break; the Replace call makes the check independent of the
        // platform's newline.
        Assert.Equal("Vehicle\nspeed", speed.Description.Replace("\r\n", "\n"));
        SignalModel temp = db.Signals.Single(s => s.SignalName == "Temp");
        // "@0-" gives big-endian and signed. The initial value 20 comes from the GenSigStartValue
        // attribute on SG_ 256 Temp.
        Assert.Equal(("BigEndian", true, 20d), (temp.ByteOrder, temp.IsSigned, temp.InitialValue));

        SignalModel mode = db.Signals.Single(s => s.SignalName == "Mode");
        SignalModel level = db.Signals.Single(s => s.SignalName == "Level");
        SignalModel fault = db.Signals.Single(s => s.SignalName == "Fault");
        Assert.True(mode.IsMultiplexer);
        Assert.Equal("Level", mode.ValueTable![1]);
        // "m1" makes Level active when the multiplexer switch "M" in the same frame, Mode, equals
        // 1.
        Assert.Equal(("m1", 1, "Mode"), (level.Multiplexing, level.MultiplexValue, level.MultiplexerSignal));
        // SG_MUL_VAL_ ranges 2-3 and 5-5 expand to each value they cover: 2, 3 and 5.
        Assert.Equal(new[] { 2, 3, 5 }, fault.MultiplexerIds);

        SignalModel ratio = db.Signals.Single(s => s.SignalName == "Ratio");
        // SIG_VALTYPE_ 1 sets the value type. The receiver is empty because Vector__XXX is the
        // only one listed. The VAL_ key 4294967295 is 0xFFFFFFFF, which as a signed 32-bit value
        // is -1, the key it is stored under.
        Assert.Equal((1, "", "Invalid"), (ratio.ValueType, ratio.ReceiverEcu, ratio.ValueTable![-1]));

        DbcPreservation pres = db.DbcPreservation!;
        Assert.Equal("BU_: Engine Gateway", pres.BuLine);
        Assert.Equal("VERSION \"\"", pres.HeaderLines[0]);
        Assert.Equal("BS_:", pres.HeaderLines.Last(l => l.Length > 0));
        // Lines between BU_ and the first BO_ are kept verbatim, including the trailing blank
        // line.
        Assert.Equal(new[] { "VAL_TABLE_ OnOff 1 \"On\" 0 \"Off\" ;", "" }, pres.PreFrameLines);
        Assert.Equal("Off", pres.NamedValueTables.Single().Choices[0]);
        Assert.Equal(16, pres.AttributeDefinitions.Single(d => d.Name == "VFrameFormat").EnumLabels.Count);
        Assert.Equal("STRING", pres.AttributeDefinitions.Single(d => d.Name == "DBName").TypeName);
        Assert.True(pres.AttributeDefinitions.Single(d => d.Name == "GenSigTimeout").IsRelation);
        Assert.Equal("0", pres.RelationAttributeDefaults["GenSigTimeout"]);
        // BA_REL_ ties a value to a node and a signal in a given frame; the value is kept as text.
        Assert.Equal(("Gateway", 256u, "Speed", "500"), pres.RelationAttributes.Select(r => (r.NodeName, r.RawMessageId, r.SignalName, r.Value)).Single());
        Assert.Equal(("Key position", "Vector__XXX"), (pres.EnvironmentVariables.Single().Comment, pres.EnvironmentVariables.Single().AccessNode));
        Assert.Equal(new[] { "Speed", "Temp" }, pres.SignalGroups.Single().SignalNames);
        Assert.Equal("Mode", pres.SgMulValEntries.Single().MultiplexerSignal);

        // Each description is written back as one quoted comment string.
        string exported = DatabaseLoader.SerializeDatabase(db, false);
        // Each expected string is the tail of a CM_ line; the description's line break becomes a
        // space in the written comment.
        Assert.Contains("Engine \"Engine control unit\";", exported);
        Assert.Contains("256 \"Engine state\";", exported);
        Assert.Contains("Speed \"Vehicle speed\";", exported);
    }

    /// <summary>
    /// Each case gives the DBC text and the message expected after the file name. The line number
    /// counts lines of the text from 1.
    /// </summary>
    [Theory]
    [InlineData("BU_: A\nBO_ 1 M: eight A\n", "line 2: expected an integer, found 'eight'")]
    [InlineData("BU_: A\n SG_ S : 0|8@1+ (1,0) [0|1] \"\" A\n", "line 2: SG_ comes before any BO_ frame")]
    [InlineData("BU_: A\nBO_ 1 M: 8 A\n SG_ S : 0|8@2+ (1,0) [0|1] \"\" A\n", "line 3: expected byte order 0 or 1, found '2'")]
    [InlineData("BU_: A\nCM_ BO_ 1 \"open\n", "line 2: a string is not closed")]
    public void MalformedDbcSaysWhereAndWhat(string text, string message)
    {
        // LoadByExtension picks the DBC reader from the name's extension, so the name must end in
        // StringTable.frl() for these texts to reach the DBC parser.
        FormatException error = Assert.Throws<FormatException>(() => DatabaseLoader.LoadByExtension("bad" + StringTable.frl(), text));
        Assert.Equal("bad" + StringTable.frl() + ", " + message + ".", error.Message);
    }

    [Fact]
    public void ExportedXmlReadsBackThroughTheXmlReader()
    {
        NetworkDatabase first = DatabaseLoader.LoadByExtension("net" + StringTable.frl(), Dbc);
        // The exported XML is parsed again under an .arxml name, so both readers see the same
        // database.
        NetworkDatabase second = ArxmlReader.Read("net.arxml", NetworkXmlExporter.ExportDatabaseToXml(first));

        Assert.Equal("Powertrain", second.Network.NetworkName);
        // The DBC has no baud rate, so this value is one the export or reader supplies itself.
        Assert.Equal(500000, second.Network.NominalBaudrate);
        Assert.Equal(first.Ecus.Select(e => (e.EcuName, e.Description)), second.Ecus.Select(e => (e.EcuName, e.Description)));
        Assert.Equal(first.Messages.Select(m => (m.MessageName, m.CanId, m.Dlc, m.TransmitterEcu, m.CycleTime, m.SendType, m.FrameFormat, m.IsCanFd, m.Description)),
            second.Messages.Select(m => (m.MessageName, m.CanId, m.Dlc, m.TransmitterEcu, m.CycleTime, m.SendType, m.FrameFormat, m.IsCanFd, m.Description)));
        // Scaling, limits and initial values go through the exporter's hidden number format.
        Assert.Equal(first.Signals.Select(Shape), second.Signals.Select(Shape));
        Assert.Equal("Mode", second.Signals.Single(s => s.SignalName == "Level").MultiplexerSignal);
        Assert.True(second.Signals.Single(s => s.SignalName == "Mode").IsMultiplexer);
        Assert.Equal(SchemaCatalog.GetSchemaFileName(first), SchemaCatalog.ReadSchemaLocation(NetworkXmlExporter.ExportDatabaseToXml(first)));
    }

    [Fact]
    public void AMalformedSchemaFileGivesAMessageNotAnException()
    {
        string folder = GenerationTestData.NewTempDir();
        File.WriteAllText(Path.Combine(folder, SchemaCatalog.DefaultSchemaFileName), "<xs:schema");

        string message = Assert.Single(SchemaValidator.ValidateAgainstSchema("<AUTOSAR/>", null, folder));
        Assert.StartsWith(StringTable.XmlErrorPrefix(), message);
    }

    /// <summary>
    /// Builds one comparable string per signal from its layout, text and multiplexing. Factor,
    /// offset, limits and initial value are left out. Value-table pairs are sorted by key so
    /// differing order does not fail the comparison.
    /// </summary>
    private static string Shape(SignalModel s) => string.Join("|", s.MessageName, s.SignalName, s.StartBit, s.BitLength, s.ByteOrder, s.IsSigned,
        s.Unit, s.ReceiverEcu, s.Description.Replace("\r\n", "\n"), s.Multiplexing, s.MultiplexValue,
        s.ValueTable is null ? "" : string.Join(",", s.ValueTable.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value)));
}
