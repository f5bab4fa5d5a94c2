/*
 * Builds every service of the program once, in the order the constructors need. The settings store
 * comes first, then the logger that most services take, then the CAN, LIN and other generation
 * holders. The sign-in, feedback and request services come last and share one API client and one
 * theme object. Close saves the settings and disposes the logo provider and the logger.
 */
using Generator.Ui;
using PrineTec.Auth.Feedback;
using PrineTec.Auth.Integration;
using PrineTec.Auth.Services;

namespace App.Dialogs;

/// <summary>
/// The program's services, created once at start from the settings file and handed to the main
/// window and its panels.
/// </summary>
public sealed class ProjectContext
{
    public ProjectContext(string? settingsFilePath = null)
    {
        this.Configuration = new AppConfigStore(settingsFilePath);
        this.Logging = new FileLogger();
        this.Logo = new LogoProvider(this.Logging);
        this.AppIcon = new AppIcon();
        // The controller copies LastFile and LastOutputFolder here once; later settings changes
        // don't reach it.
        this.NetworkDatabase = new NetworkController(this.Configuration.Current, this.Logging);
        this.CodeGeneration = new CodeGenerationController(this.Logging);
        this.BootloaderGeneration = new BootloaderGenerationContext();
        this.LinNetworkDatabase = new NetworkSession(this.Logging);
        // Takes the LIN session built on the line above, so the two must stay in this order.
        this.LinGeneration = new NetworkModule(this.Logging, this.LinNetworkDatabase);
        this.NvMGeneration = new ConfigHolder(this.Logging);
        this.EcuMGeneration = new EcuMGenerationContext(this.Logging);
        this.BswMGeneration = new BswMGenerationContext(this.Logging);
        this.NmGeneration = new NmGenerationContext(this.Logging);
        // Every instance reads the static palette, so this one follows whatever theme
        // ThemeManager.Apply set last.
        ThemeManager theme = new();
        AuthApiClient api = new(this.Configuration.Current);
        this.Auth = new AuthApplicationContext(new AuthSessionService(api, this.Configuration), theme);
        this.Feedback = new FeedbackService(api, this.Configuration, theme, this.Logging);
        this.CustomSoftwareRequest = new CustomSoftwareRequestService(api, this.Configuration, theme, this.Logging);
    }

    public AppConfigStore Configuration { get; }

    public FileLogger Logging { get; }

    public LogoProvider Logo { get; }

    public AppIcon AppIcon { get; }

    public NetworkController NetworkDatabase { get; }

    internal CodeGenerationController CodeGeneration { get; }

    internal BootloaderGenerationContext BootloaderGeneration { get; }

    public NetworkSession LinNetworkDatabase { get; }

    internal NetworkModule LinGeneration { get; }

    internal ConfigHolder NvMGeneration { get; }

    internal EcuMGenerationContext EcuMGeneration { get; }

    internal BswMGenerationContext BswMGeneration { get; }

    internal NmGenerationContext NmGeneration { get; }

    public AuthApplicationContext Auth { get; }

    public FeedbackService Feedback { get; }

    public CustomSoftwareRequestService CustomSoftwareRequest { get; }

    /// <summary>Saves the settings and closes the log.</summary>
    public void Close()
    {
        this.Configuration.Save();
        this.Logo.Dispose();
        // The logger is disposed last, after the logo provider that was built with it.
        this.Logging.Dispose();
    }
}
