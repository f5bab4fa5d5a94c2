/*
 * Tests host each of the four module pages on one shared form, backed by a ProjectContext whose
 * settings file and output folder sit in a fresh temporary directory. Page builds the page for a
 * module name, docks it, shows the form and loads the page from the network, as the main window
 * does. Tests then drive the page through generation, its add, remove and New actions and its grid
 * cells. Results are checked in the generated file under the output folder or in the context's
 * configuration lists.
 */
using App.Dialogs;
using App.Views.BswM;
using Generator.Ui;
using PrivoTro.Models;
using PrivoTro.Models.BswM;
using PrivoTro.Models.Common;
using PrivoTro.Models.Nm;

namespace PrivoTro.Tests;

/// <summary>The NvM, EcuM, BswM and NM pages, hosted and loaded as the main window does.</summary>
public sealed class ModulePageTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own directory and never
    /// sees another test's settings or output.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "module-pages-" + Guid.NewGuid().ToString("N"));
    private readonly ProjectContext _context;
    // Room for the grids' rows: Mono's grid throws when it removes the current row of a grid that shows none.
    private readonly Form _form = new() { ClientSize = new System.Drawing.Size(1000, 800) };

    public ModulePageTests()
    {
        Directory.CreateDirectory(_dir);
        _context = new ProjectContext(Path.Combine(_dir, "settings.json"));
        // The output folder is only set here, not created; the validation test relies on it
        // staying absent when generation is refused.
        _context.Configuration.Update(c => c.LastOutputFolder = Path.Combine(_dir, "out"));
    }

    public void Dispose()
    {
        // The recursive delete below also removes settings.json and any generated output.
        _form.Dispose();
        _context.Close();
        Directory.Delete(_dir, true);
    }

    private ConfigPanelBase Page(string module)
    {
        // Any name other than NvM, EcuM or BswM falls through to the NM page, so both "Nm" and a
        // mistyped name give an NmConfigPage.
        ConfigPanelBase page = module switch
        {
            "NvM" => new NvMBlockGridPanel(_context),
            "EcuM" => new EcuMSettingsPage(_context),
            "BswM" => new BswMConfigPanel(_context),
            _ => new NmConfigPage(_context)
        };
        page.Dock = DockStyle.Fill;
        _form.Controls.Add(page);
        // The form is shown before loading, so the page's grids are on a visible, sized form when
        // their rows arrive.
        _form.Show();
        page.LoadFromNetwork();
        return page;
    }

    /// <summary>
    /// Depth-first walk of the whole control tree that yields a match before its children, so
    /// results follow Controls order; the tests rely on that order for which button is add and
    /// which is remove.
    /// </summary>
    private static IEnumerable<T> All<T>(Control root) where T : Control =>
        root.Controls.Cast<Control>().SelectMany(c => (c is T t ? new[] { t } : []).Concat(All<T>(c)));

    /// <summary>
    /// Each row gives the module, its output file relative to the out folder, an element name that
    /// must appear in identifier form, and a literal line produced by the default values.
    /// </summary>
    [Theory]
    [InlineData("NvM", "NvM/NvM_Cfg.h", "DemPrimaryMemory", "NVM_BLOCK_COUNT 1u")]
    [InlineData("EcuM", "EcuM/EcuM_Cfg.h", C.EcuMDefaultSourceCan, "ECUM_DEFAULT_SHUTDOWN_TARGET ECUM_STATE_OFF")]
    [InlineData("BswM", "BswM/BswM_Cfg.c", "Rule_Startup", "BSWM_RULE_COUNT 2u")]
    [InlineData("Nm", "Nm/Nm_Cfg.h", "NmChannel_Can0", "NM_MSG_TIMEOUT_MS 2000u")]
    public void Default_configuration_generates_its_file_with_its_values(string module, string file, string name, string line)
    {
        ConfigPanelBase page = Page(module);

        page.RunCodeGeneration();

        Assert.Equal(CodeGenerationStatus.Generated, page.LastResult!.Status);
        string content = File.ReadAllText(Path.Combine(_dir, "out", file));
        Assert.Contains(ConfigNaming.ToIdentifierName(name), content);
        Assert.Contains(line, content);
        // No leftover double-brace markers may remain in the generated text.
        Assert.DoesNotContain("{{", content);
    }

    [Theory]
    [InlineData("NvM", "NvM_DefaultValue")]
    [InlineData("EcuM", C.ValidateEcuMWakeupSource)]
    [InlineData("BswM", "BswM_RuleActionListMissing")]
    [InlineData("Nm", "Nm_ChannelId")]
    public void A_validation_error_refuses_generation_with_its_finding(string module, string finding)
    {
        ConfigPanelBase page = Page(module);
        // Each case breaks one default; the Nm case relies on the new channel's default Id
        // clashing with the first channel's.
        switch (module)
        {
            case "NvM": _context.NvMGeneration.Config.Blocks[0].DefaultValue = "0x100"; break;
            case "EcuM": _context.EcuMGeneration.Config.WakeupSources[0].Name = ""; break;
            case "BswM": _context.BswMGeneration.Config.Rules[0].TrueActionList = "Missing"; break;
            default: _context.NmGeneration.Config.Channels.Add(new NmChannel { Name = "Second" }); break;
        }

        page.RunCodeGeneration();

        Assert.Equal(CodeGenerationStatus.Failed, page.LastResult!.Status);
        Assert.Contains(page.LastResult.Messages, m => m.Contains(finding));
        // A refused generation must write nothing, not even the output folder.
        Assert.False(Directory.Exists(Path.Combine(_dir, "out")));
    }

    [Theory]
    [InlineData("NvM")]
    [InlineData("EcuM")]
    [InlineData("BswM")]
    [InlineData("Nm")]
    public void Add_remove_and_New_change_the_configuration(string module)
    {
        ConfigPanelBase page = Page(module);
        // The non-generic IList lets one test handle four different element types.
        System.Collections.IList list = module switch
        {
            "NvM" => _context.NvMGeneration.Config.Blocks,
            "EcuM" => _context.EcuMGeneration.Config.WakeupSources,
            "BswM" => _context.BswMGeneration.Config.Rules,
            _ => _context.NmGeneration.Config.Channels
        };
        Button[] buttons = All<Button>(page).ToArray();
        DataGridView grid = All<DataGridView>(page).First();
        int count = list.Count;

        // buttons[0] is taken as add and buttons[1] as remove, by their order in the control tree.
        buttons[0].PerformClick();
        Assert.Equal(count + 1, list.Count);

        // Making row 0 current selects the first element, so remove must delete exactly that
        // object, checked by reference below.
        grid.CurrentCell = grid.Rows[0].Cells[0];
        object first = list[0]!;
        buttons[1].PerformClick();
        Assert.Equal(count, list.Count);
        Assert.DoesNotContain(first, list.Cast<object>());

        // One more add followed by New must restore the defaults, and the grid's row count shows
        // it rebound to the reset list.
        buttons[0].PerformClick();
        page.NewConfiguration();
        Assert.Equal(count, grid.Rows.Count);
    }

    [Fact]
    public void The_BswM_mode_column_edits_the_rule_mode()
    {
        DataGridView rules = All<DataGridView>(Page("BswM")).First();

        // Column 1 is the mode column; writing its cell must reach the bound rule.
        rules.Rows[0].Cells[1].Value = BswMMode.Startup;

        Assert.Equal(BswMMode.Startup, _context.BswMGeneration.Config.Rules[0].Mode);
    }

    [Fact]
    public void Generation_cuts_the_page_list_to_the_free_version_limit()
    {
        ConfigPanelBase page = Page("NvM");
        Button add = All<Button>(page).First();
        // The condition uses <=, so the loop stops one element over the limit.
        while (_context.NvMGeneration.Config.Blocks.Count <= GenerationLimits.FreeVersionMaxElements)
            add.PerformClick();

        page.RunCodeGeneration();

        // Generation trims the page's own list, not just the output, reports it in the first
        // message and still succeeds.
        Assert.Equal(GenerationLimits.FreeVersionMaxElements, _context.NvMGeneration.Config.Blocks.Count);
        Assert.Contains("free version", page.LastResult!.Messages[0]);
        Assert.Equal(CodeGenerationStatus.Generated, page.LastResult.Status);
    }
}
