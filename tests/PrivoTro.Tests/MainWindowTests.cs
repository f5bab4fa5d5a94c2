/*
 * Tests the main window as a whole, with a ProjectContext built from a settings file and a local
 * sign-in server shared across the class. Most tests sign a user in first and show the window on a
 * private synchronization context, so the sign-in gate's continuations run on the test thread. The
 * tests then check menu locking, the status bar per tab, theme changes through the settings
 * dialog, saving on Exit, and the help and about dialogs.
 */
using App.Dialogs;
using App.Localization;
using PrineTec.Auth;

namespace PrivoTro.Tests;

/// <summary>
/// The main window as Main joins it: a ProjectContext from a settings file, the sign-in stand-in
/// server behind it.
/// </summary>
public sealed class MainWindowTests : IClassFixture<AuthServerFixture>, IDisposable
{
    private readonly AuthServerFixture server;
    private readonly string folder = Path.Combine(Path.GetTempPath(), "main-window-" + Guid.NewGuid().ToString("N"));

    public MainWindowTests(AuthServerFixture server)
    {
        this.server = server;
        // Every message box answers OK, so no modal box can stop a test.
        EvaluationVersionNotice.ShowMessageBoxForTests = (_, _, title) => DialogResult.OK;
    }

    /// <summary>
    /// The theme is global; resetting it to Light keeps the dark theme set by the settings test
    /// from reaching later tests.
    /// </summary>
    public void Dispose() => ThemeManager.Apply(new Form(), AppTheme.Light);

    private string SettingsFile => Path.Combine(this.folder, "settings.json");

    /// <summary>A context whose settings hold a signed-in user, so showing the window opens no sign-in form.</summary>
    private ProjectContext SignedInContext()
    {
        ProjectContext context = new(this.SettingsFile);
        context.Configuration.Update(config => config.Service.ServiceBaseUrl = this.server.BaseUrl);
        // A new address per context keeps the server's per-address codes apart between tests.
        string email = $"ann.{Guid.NewGuid():N}@example.com";
        Assert.True(context.Auth.Session.SendVerificationCodeAsync("Ann Example", email, "Example Co").GetAwaiter().GetResult().Success);
        // The code the server last issued for this address completes sign-in. The two async calls
        // are awaited synchronously because the test runs on one thread.
        Assert.True(context.Auth.Session.VerifyAndCheckAccessAsync("Ann Example", email, "Example Co", this.server.LastCode(email)).GetAwaiter().GetResult().Success);
        return context;
    }

    /// <summary>
    /// Shows the window, which starts the sign-in gate, and runs the gate's continuations on this
    /// thread until the window unlocks. (Mono's WindowsFormsSynchronizationContext posts to the
    /// thread that first created it, which in a test run is not always this one.)
    /// </summary>
    private static void ShowUnlocked(MainForm form)
    {
        SynchronizationContext? previous = SynchronizationContext.Current;
        ThisThreadContext context = new();
        SynchronizationContext.SetSynchronizationContext(context);
        try
        {
            form.Show();
            // Each poll runs the work posted so far, then checks whether New is enabled. RunPosted
            // always returns true, so only the menu state ends the wait.
            WaitFor(() => context.RunPosted() && FileItems(form)[0].Enabled);
        }
        finally
        {
            // The previous context is restored even if showing throws, so later tests keep theirs.
            SynchronizationContext.SetSynchronizationContext(previous);
        }
    }

    /// <summary>
    /// Separators are skipped, so the indexes are New 0, Open 1, Save 2, Generate 3, Settings 4,
    /// Sign in 5, Exit 6.
    /// </summary>
    private static ToolStripItem[] FileItems(MainForm form) =>
        ((ToolStripMenuItem)form.MainMenuStrip!.Items[0]).DropDownItems.Cast<ToolStripItem>().Where(item => item is not ToolStripSeparator).ToArray();

    private static string StatusText(MainForm form) => form.Controls.OfType<StatusStrip>().Single().Items[0].Text;

    /// <summary>
    /// Direct children are searched before any descendant.
    /// </summary>
    private static T Find<T>(Control root) where T : Control =>
        root.Controls.OfType<T>().FirstOrDefault() ?? root.Controls.Cast<Control>().Select(Find<T>).First(found => found is not null);

    private static void WaitFor(Func<bool> condition)
    {
        // On timeout the loop just stops; the assertions that follow then fail with the real
        // cause.
        DateTime deadline = DateTime.UtcNow.AddSeconds(15);
        while (!condition() && DateTime.UtcNow < deadline)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    /// <summary>
    /// Queues posted work instead of running it, so the test decides when continuations run and on
    /// which thread.
    /// </summary>
    private sealed class ThisThreadContext : SynchronizationContext
    {
        private readonly System.Collections.Concurrent.ConcurrentQueue<(SendOrPostCallback, object?)> posted = new();

        public override void Post(SendOrPostCallback d, object? state) => this.posted.Enqueue((d, state));

        public bool RunPosted()
        {
            // Work posted while the queue is draining is run in the same call.
            while (this.posted.TryDequeue(out var work))
            {
                work.Item1(work.Item2);
            }

            return true;
        }
    }

    [Fact]
    public void The_window_starts_locked_and_a_stored_session_unlocks_it_when_shown()
    {
        ProjectContext context = this.SignedInContext();
        using MainForm form = new(context);

        // New, Open, Save and Generate wait for sign-in; Settings, Sign in and Exit never do.
        Assert.Equal([false, false, false, false, true, true, true], FileItems(form).Select(item => item.Enabled));
        Assert.Equal(form.LockedStatusMessage, StatusText(form));

        ShowUnlocked(form);

        Assert.All(FileItems(form), item => Assert.True(item.Enabled));
        Assert.Equal(form.FormatUserDescription(context.Auth.Session.ActiveUser!), StatusText(form));
    }

    [Fact]
    public void The_status_bar_follows_the_selected_tab()
    {
        ProjectContext context = this.SignedInContext();
        context.Configuration.Update(config => config.LastOutputFolder = Path.Combine(this.folder, "out"));
        context.NetworkDatabase.UpdateDatabase(GenerationTestData.SmallDatabase());
        using MainForm form = new(context);
        ShowUnlocked(form);
        TabControl tabs = Find<TabControl>(form);
        GenerationTestData.FindAll<CheckedListBox>(tabs.TabPages[0]).Last().SetItemChecked(0, false);

        // Unchecking the first message on tab 0 must show up in tab 2's summary.
        tabs.SelectedIndex = 3;
        Assert.Equal("Timing" + StringTable.CachedText1060(), StatusText(form));
        tabs.SelectedIndex = 2;
        Assert.Equal(StringTable.CachedText1049(), StatusText(form));
        Assert.Contains(GenerationTestData.FindAll<Label>(tabs.TabPages[2]), label => label.Text == "2 of 2 ECUs and 1 of 2 messages selected");

        tabs.SelectedIndex = 5;
        // Index 3 is Generate; the files go under the output folder set above.
        FileItems(form)[3].PerformClick();
        Assert.StartsWith(CodeGenerationStatus.Generated.ToStatusText() + StringTable.CachedText722(), StatusText(form));
        Assert.True(Directory.Exists(Path.Combine(this.folder, "out", "NvM")));
    }

    [Fact]
    public void Settings_restyle_the_window_and_exit_saves_them()
    {
        ProjectContext context = this.SignedInContext();
        using MainForm form = new(context);
        ShowUnlocked(form);
        List<ConfigurationChangeScope> scopes = [];
        context.Configuration.ConfigurationChanged += (_, e) => scopes.Add(e.Scope);
        // Only one scope entry is expected below, so this plain update must record nothing, while
        // the dialog's OK records one entry carrying both flags.
        context.Configuration.Update(config => config.LastFile = "plain update");

        using (SettingsDialog dialog = new(context))
        {
            dialog.Show();
            Find<ComboBox>(dialog).SelectedIndex = (int)AppTheme.Dark;
            dialog.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(button => button.DialogResult == DialogResult.OK).PerformClick();
        }

        Assert.Equal([ConfigurationChangeScope.Appearance | ConfigurationChangeScope.Workspace], scopes);
        Assert.Same(ColorPalette.Dark, ThemeManager.CurrentPalette);
        Assert.Equal(ColorPalette.Dark.FormBackground, form.BackColor);

        // Set on Current without Update, so only Exit's save can put it in the file.
        context.Configuration.Current.ConfigurationName = "Bench";
        // Index 6 is Exit, which writes the settings before closing.
        FileItems(form)[6].PerformClick();
        Assert.Equal("Bench", new AppConfigStore(this.SettingsFile).Current.ConfigurationName);
        Assert.Equal(AppTheme.Dark, new AppConfigStore(this.SettingsFile).Current.Theme);
    }

    [Fact]
    public void Help_documents_show_the_loader_text_and_about_shows_the_configuration()
    {
        ProjectContext context = new(this.SettingsFile);

        using TextViewerDialog documentation = new(context, StringTable.CachedText1085(), StringTable.CachedText1112());
        using AboutDialog about = new(context);

        // No document ships under the hidden file name, so the viewer shows where it looked.
        Assert.Contains(BundleLocator.FindUp(StringTable.duu(), StringTable.duv(), StringTable.CachedText1112()), Find<TextBox>(documentation).Text);
        Assert.Contains(context.Configuration.Current.Version, Find<TextBox>(about).Text);
    }
}
