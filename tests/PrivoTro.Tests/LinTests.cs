/*
 * Checks the LIN network page and its controller against a small LDF. It covers import, the New
 * reset, a file that cannot be read, generation into the LIN template output, free-version cuts,
 * and refusal on a bad signal layout. Each test builds a fresh context whose output folder lies
 * inside a private temp folder. The page is loaded from the network before any test runs and
 * disposed afterwards.
 */
using App.Dialogs;
using App.Localization;
using App.Views.BswM;
using Configuration;
using PrivoTro.Models;
using PrivoTro.Models.Lin;

namespace PrivoTro.Tests;

public class LinTests : IDisposable
{
    /// <summary>
    /// Three frames: GatewayCmd carries one 8-bit signal, DoorStatus two signals at bits 0 and 16,
    /// and DoorDiag none. The schedule runs all three.
    /// </summary>
    private const string Ldf = """
        LIN_description_file;
        LIN_protocol_version = "2.1";
        LIN_speed = 19.2 kbps;
        Nodes {
          Master: Gateway, 5 ms, 0.1 ms;
          Slaves: Door;
        }
        Signals {
          LockCmd: 8, 0, Gateway, Door;
          WindowPos: 16, 0, Door, Gateway;
          DoorState: 4, 1, Door, Gateway;
        }
        Frames {
          GatewayCmd: 0x10, Gateway, 2 { LockCmd, 0; }
          DoorStatus: 0x11, Door, 4 { WindowPos, 0; DoorState, 16; }
          DoorDiag: 0x12, Door, 1 { }
        }
        Schedule_tables {
          Normal { GatewayCmd delay 10 ms; DoorStatus delay 20 ms; DoorDiag delay 20 ms; }
        }
        """;

    private readonly string tempDir = Path.Combine(Path.GetTempPath(), "lin-" + Guid.NewGuid().ToString("N"));
    private readonly ProjectContext context;
    private readonly LinNetworkPage page;

    public LinTests()
    {
        Directory.CreateDirectory(tempDir);
        context = new ProjectContext(Path.Combine(tempDir, "settings.json"));
        // The output folder is set before the page is built, and is not created here, so a test
        // can tell whether generation wrote anything.
        context.Configuration.Update(c => c.LastOutputFolder = Path.Combine(tempDir, "out"));
        page = new LinNetworkPage(context);
        page.LoadFromNetwork();
    }

    public void Dispose()
    {
        page.Dispose();
        Directory.Delete(tempDir, true);
    }

    private LinNetwork Network => context.LinNetworkDatabase.Network;

    private string ImportLdf()
    {
        string path = Path.Combine(tempDir, "door.ldf");
        File.WriteAllText(path, Ldf);
        Assert.True(context.LinNetworkDatabase.LoadFile(path));
        return path;
    }

    private static IEnumerable<T> Find<T>(Control root) where T : Control =>
        root.Controls.Cast<Control>().SelectMany(c => (c is T t ? new[] { t } : []).Concat(Find<T>(c)));

    [Fact]
    public void Importing_an_ldf_fills_the_network_and_the_page_and_New_resets_it()
    {
        string path = ImportLdf();

        // A successful load leaves no messages.
        Assert.Empty(context.LinNetworkDatabase.Messages);
        // "19.2 kbps" becomes 19200 bits per second; the master's "5 ms, 0.1 ms" become the time
        // base and jitter.
        Assert.Equal(("2.1", 19200, "Gateway", 5.0, 0.1), (Network.ProtocolVersion, Network.Speed, Network.MasterNodeName, Network.TimeBaseMs, Network.JitterMs));
        Assert.Equal(["Gateway:Master", "Door:Slave"], Network.Nodes.Select(n => $"{n.Name}:{n.Role}"));
        // Hex IDs 0x10 to 0x12 appear as 16 to 18, and every frame of this 2.1 file has the
        // Enhanced checksum.
        Assert.Equal(["GatewayCmd:16:2:Enhanced", "DoorStatus:17:4:Enhanced", "DoorDiag:18:1:Enhanced"], Network.Frames.Select(f => $"{f.Name}:{f.FrameId}:{f.LengthBytes}:{f.Checksum}"));
        Assert.Equal(["LockCmd@GatewayCmd:0/8", "WindowPos@DoorStatus:0/16", "DoorState@DoorStatus:16/4"], Network.Signals.Select(s => $"{s.Name}@{s.FrameName}:{s.Offset}/{s.SizeBits}"));
        Assert.Equal("Normal", Assert.Single(Network.ScheduleTables).Name);
        Assert.Equal([10.0, 20.0, 20.0], Network.ScheduleTables[0].Entries.Select(e => e.DelayMs));
        // These are the row counts of the page's four grids, in control-tree order, after the
        // import refreshed them.
        Assert.Equal([2, 3, 3, 3], Find<DataGridView>(page).Select(g => g.Rows.Count));
        Assert.Contains(Find<TextBox>(page), t => t.Text == path);

        page.NewConfiguration();

        Assert.Equal(NetworkStatus.NoProject, context.LinNetworkDatabase.Status);
        // New replaces the imported network with a default one holding only MasterFrame, and each
        // grid drops to one row.
        Assert.Equal("MasterFrame", Assert.Single(Network.Frames).Name);
        Assert.Equal([1, 1, 1, 1], Find<DataGridView>(page).Select(g => g.Rows.Count));
    }

    [Fact]
    public void An_ldf_that_cannot_be_read_leaves_the_network_and_gives_a_message()
    {
        LinNetwork before = Network;

        Assert.False(context.LinNetworkDatabase.LoadFile(Path.Combine(tempDir, "missing.ldf")));

        // A failed load keeps the same network object rather than an emptied one.
        Assert.Same(before, Network);
        Assert.Equal(NetworkStatus.Error, context.LinNetworkDatabase.Status);
        Assert.StartsWith("Could not read ", context.LinNetworkDatabase.Messages.First());
    }

    [Fact]
    public void Generation_writes_the_network_into_the_lin_template_output()
    {
        ImportLdf();

        page.RunCodeGeneration();

        Assert.Equal(CodeGenerationStatus.Generated, page.LastResult!.Status);
        // The file lands under the configured output folder, in
        // StringTable.NetworkOutputSubfolder().
        string text = File.ReadAllText(Path.Combine(tempDir, "out", StringTable.NetworkOutputSubfolder(), "Lin_Cfg.c"));
        foreach (string value in new[] { "\"2.1\"", "19200u", "Gateway.", "GatewayCmd", "DoorDiag", "WindowPos", "DoorState", "Normal", StringTable.linRoleMasterMacro() })
        {
            Assert.Contains(value, text);
        }
        // A leftover "{{" would mean some template marker was written out unfilled.
        Assert.DoesNotContain("{{", text);
    }

    [Fact]
    public void Generation_over_the_free_limits_cuts_frames_tables_and_what_points_at_them()
    {
        // Together with the network's existing frame this is one more frame than the limit. If the
        // limit is 10, there are 11 frames; cutting to 10 leaves F9 last and drops F10.
        for (int i = 1; i <= GenerationLimits.FreeVersionMaxMessages; i++)
        {
            Network.Frames.Add(new LinFrame { Name = "F" + i, FrameId = 20 + i, Publisher = "Master", LengthBytes = 8 });
        }
        // Cut lives in the frame that is cut, so it must be removed with it.
        Network.Signals.Add(new LinSignal { Name = "Cut", FrameName = "F10", SizeBits = 8 });
        // Adding as many tables as the limit allows, on top of the existing NormalTable, puts the
        // count one over the limit.
        for (int i = 0; i < GenerationLimits.FreeVersionMaxScheduleTables; i++)
        {
            LinScheduleTable table = new() { Name = "T" + i };
            table.Entries.Add(new LinScheduleEntry { FrameName = "F9", DelayMs = 5 });
            table.Entries.Add(new LinScheduleEntry { FrameName = "F10", DelayMs = 5 });
            Network.ScheduleTables.Add(table);
        }

        page.RunCodeGeneration();

        // The first message is the value GenerationLimits.alq gives for 11 and 3, and the run
        // still counts as Generated.
        Assert.Equal(GenerationLimits.alq(11, 3), page.LastResult!.Messages[0]);
        Assert.Equal(CodeGenerationStatus.Generated, page.LastResult.Status);
        Assert.Equal(GenerationLimits.FreeVersionMaxMessages, Network.Frames.Count);
        Assert.Equal("F9", Network.Frames.Last().Name);
        Assert.DoesNotContain(Network.Signals, s => s.Name == "Cut");
        Assert.Equal(["NormalTable", "T0"], Network.ScheduleTables.Select(t => t.Name));
        // T0 survives but loses its F10 entry, because that frame no longer exists.
        Assert.Equal(["F9"], Network.ScheduleTables[1].Entries.Select(e => e.FrameName));
    }

    [Fact]
    public void Generation_is_refused_with_the_finding_when_a_signal_runs_past_its_frame()
    {
        ImportLdf();
        // 12 + 8 = 20 bits, but GatewayCmd is 2 bytes, 16 bits, so LockCmd runs past its frame.
        Network.Signals[0].Offset = 12;

        page.RunCodeGeneration();

        Assert.Equal(CodeGenerationStatus.Failed, page.LastResult!.Status);
        Assert.Contains(page.LastResult.Messages, m => m.Contains("'LockCmd' (offset 12, 8-bit) runs past frame 'GatewayCmd' (16-bit)"));
        // The refused run creates no output folder at all.
        Assert.False(Directory.Exists(Path.Combine(tempDir, "out")));
    }
}
