using System.Reflection;
using App.Dialogs;
using PrineTec.Auth;
using PrineTec.Auth.CustomSoftwareRequest;
using PrineTec.Auth.Feedback;
using PrineTec.Auth.Forms;
using PrineTec.Auth.Integration;
using PrineTec.Auth.Services;
using PrineTec.Auth.Startup;

namespace PrivoTro.Tests;

/// <summary>
/// The sign-in library's jobs against the sign-in stand-in server, through the services its forms
/// and the gate call.
/// </summary>
public sealed class AuthTests(AuthServerFixture server) : IClassFixture<AuthServerFixture>
{
    /// <summary>
    /// A GUID in N format makes every address unique, so users and codes left by other tests on the
    /// shared server never match, and LastCode finds only this address's lines.
    /// </summary>
    private static string NewEmail() => $"ann.{Guid.NewGuid():N}@example.com";

    /// <summary>The program's settings store and session service, with the settings in a new temporary file.</summary>
    private (AppConfigStore Configuration, AuthSessionService Session) NewSession(string? baseUrl = null)
    {
        // A new folder per call gives each test its own settings file, starting from defaults.
        var context = new ProjectContext(Path.Combine(Path.GetTempPath(), "auth-" + Guid.NewGuid().ToString("N"), "settings.json"));
        // The optional URL lets a test point the session at an address where nothing listens.
        context.Configuration.Update(config => config.Service.ServiceBaseUrl = baseUrl ?? server.BaseUrl);
        // Both come from the same context, so assertions on the store see what the session has
        // written.
        return (context.Configuration, context.Auth.Session);
    }

    private async Task<AuthActionResult> SignInAsync(AuthSessionService session, string email)
    {
        // Fails the test with the server's message if the send is refused; the code is then read
        // from the server's file.
        var sent = await session.SendVerificationCodeAsync("Ann Example", email, "Example Co");
        Assert.True(sent.Success, sent.Message);
        // The verification result is returned unchecked, so each caller asserts on it itself.
        return await session.VerifyAndCheckAccessAsync("Ann Example", email, "Example Co", server.LastCode(email));
    }

    [Fact]
    public async Task Sending_a_code_and_verifying_it_signs_the_user_in()
    {
        var (configuration, session) = NewSession();
        var email = NewEmail();

        var result = await SignInAsync(session, email);

        Assert.True(result.Success, result.Message);
        // The send just made starts a cooldown of at most 60 s; the lower bound of 55 leaves room
        // for the verify round trip.
        Assert.InRange(session.GetCooldownSecondsRemaining(), 55, 60);
        Assert.NotNull(configuration.Current.Auth.LastSendCodeUtc);
        var user = Assert.Single(configuration.Current.Auth.CachedUsers);
        Assert.Equal(email, user.Email);
        Assert.Equal(user.Id, configuration.Current.Auth.ActiveUserId);
        Assert.Equal(result.SessionToken, configuration.Current.Auth.UserSessionToken);
        Assert.NotEmpty(result.SessionToken);
        // Lookup ignores case and returns the same cached instance that the settings hold.
        Assert.Same(user, session.TryFindCachedUser(email.ToUpperInvariant()));
        // A second store opened on the same path reads the file, so the token was saved to disk
        // and not only kept in memory.
        Assert.Equal(result.SessionToken, new AppConfigStore(configuration.GetSettingsFilePath()).Current.Auth.UserSessionToken);
    }

    [Fact]
    public async Task A_wrong_code_is_refused_and_five_lock_verification()
    {
        var (configuration, session) = NewSession();
        var email = NewEmail();
        Assert.True((await session.SendVerificationCodeAsync("Ann Example", email, "Example Co")).Success);
        var code = server.LastCode(email);
        // Picks a code that is certain to differ from the real one: 111111 when the server
        // happened to send 000000.
        var wrongCode = code == "000000" ? "111111" : "000000";

        var refused = await session.VerifyAndCheckAccessAsync("Ann Example", email, "Example Co", wrongCode);

        Assert.False(refused.Success);
        Assert.NotEmpty(refused.Message);
        // A refused code caches no user and stores no token, and one failure alone starts no lock.
        Assert.Empty(configuration.Current.Auth.CachedUsers);
        Assert.Empty(configuration.Current.Auth.UserSessionToken);
        Assert.Equal(0, session.GetVerifyLockSecondsRemaining());

        // Attempts 2 to 5 bring the failures to five in total, after which verification is locked.
        for (var attempt = 2; attempt <= 5; attempt++)
        {
            await session.VerifyAndCheckAccessAsync("Ann Example", email, "Example Co", wrongCode);
        }

        Assert.InRange(session.GetVerifyLockSecondsRemaining(), 1, 60);
        // While the lock runs, even the correct code is refused.
        Assert.False((await session.VerifyAndCheckAccessAsync("Ann Example", email, "Example Co", code)).Success);
    }

    [Fact]
    public async Task An_unreachable_service_gives_a_refusal_not_an_exception()
    {
        // Nothing listens on loopback port 1, so the send fails at connection.
        var (_, session) = NewSession("http://127.0.0.1:1");

        var result = await session.SendVerificationCodeAsync("Ann Example", NewEmail(), "Example Co");

        Assert.False(result.Success);
        Assert.NotEmpty(result.Message);
        // A failed send starts no cooldown.
        Assert.Equal(0, session.GetCooldownSecondsRemaining());
    }

    [Fact]
    public async Task A_cached_user_prefills_the_sign_in_form_and_deleting_the_active_user_ends_its_session()
    {
        var (configuration, session) = NewSession();
        var first = (await SignInAsync(session, NewEmail())).User!;
        // The second sign-in becomes the active user, which the deletion below depends on.
        var active = (await SignInAsync(session, NewEmail())).User!;

        // The form is built on the live session and disposed at the end of the block; the prefill
        // puts the first user's email into one of its nested text boxes.
        using (var form = new LoginVerificationForm(session, new ThemeManager()))
        {
            form.ApplyRegistrationPrefill(AuthRegistrationPrefill.FromUser(first));
            Assert.Contains(TextBoxes(form), box => box.Text == first.Email);
        }

        // Preparing by Id gives the cached user whose Id is passed to DeleteUserAsync.
        Assert.True(AuthUserValidator.TryPrepareForAction(session.CachedUsers, active.Id, out var prepared, out _));
        Assert.True((await session.DeleteUserAsync(prepared.Id)).Success);

        Assert.Equal(first.Id, Assert.Single(session.CachedUsers).Id);
        // Deleting the active user also clears the active Id and the session token; the other
        // cached user remains.
        Assert.Empty(configuration.Current.Auth.ActiveUserId);
        Assert.Empty(configuration.Current.Auth.UserSessionToken);
        // The removed user no longer validates, and a second delete of it is refused.
        Assert.False(AuthUserValidator.TryPrepareForAction(session.CachedUsers, active, out var message));
        Assert.NotNull(message);
        Assert.False((await session.DeleteUserAsync(active.Id)).Success);
    }

    [Fact]
    public async Task The_startup_gate_accepts_a_stored_session_and_ends_a_refused_one()
    {
        // The message-box hook records the notice title and answers OK, so the gate shows no real
        // dialog.
        PrineTecAuthOptions.IsEvaluationVersion = EditionRuntime.EvaluationEnabled;
        var notices = new List<string>();
        EvaluationVersionNotice.ShowMessageBoxForTests = (_, _, title) =>
        {
            notices.Add(title);
            return DialogResult.OK;
        };
        var (configuration, session) = NewSession();
        var email = NewEmail();
        await SignInAsync(session, email);
        var auth = new AuthApplicationContext(session, new ThemeManager());

        var host = new FakeHost();
        // With a valid stored session, the gate makes one ApplyLockState(false, user) call and
        // shows the evaluation notice once.
        await AuthApplicationGate.AuthorizeStartupAsync(host, auth, _ => { }, CancellationToken.None);

        Assert.Equal([$"locked False {email}"], host.Calls);
        Assert.Equal([EvaluationVersionNotice.Title], notices);

        // Stores a token the server never issued, so the gate's check is refused.
        configuration.Current.Auth.UserSessionToken = "expired";
        await AuthApplicationGate.AuthorizeStartupAsync(host, auth, _ => { }, CancellationToken.None);

        // The refusal brings ExitForExpiredSession(true, null), recorded with an empty email; no
        // second notice follows, the token is cleared, and the user stays cached as the active
        // one.
        Assert.Equal([$"locked False {email}", "expired True "], host.Calls);
        Assert.Single(notices);
        Assert.Empty(configuration.Current.Auth.UserSessionToken);
        Assert.Equal(email, session.ActiveUser?.Email);
    }

    [Fact]
    public async Task Feedback_with_an_empty_email_is_refused_and_a_complete_one_is_stored()
    {
        var email = NewEmail();
        // The client reads the service URL from the current settings, so it posts to the fixture's
        // server.
        var api = new AuthApiClient(NewSession().Configuration.Current);

        Assert.False(FeedbackFormValidator.TryValidateSenderEmail(" ", out var error));
        // The stub text table turns the key into its name, which is why the error compares with
        // nameof.
        Assert.Equal(nameof(AuthTextKeys.FeedbackValidationSenderEmailRequired), error);
        Assert.True(FeedbackFormValidator.TryValidateSenderEmail(email, out _));
        // The first catalog issue is a valid choice; the stored submission must contain this
        // test's address.
        var result = await api.SubmitFeedbackAsync("Ann Example", email, "Example Co", FeedbackIssueCatalog.Issues[0], "It stops at start.");

        Assert.True(result.Success, result.Message);
        Assert.Contains(email, server.Submissions());
    }

    [Fact]
    public async Task A_sixth_attachment_is_refused_and_five_are_sent()
    {
        var email = NewEmail();
        var api = new AuthApiClient(NewSession().Configuration.Current);
        // Six payloads with the same three bytes; the content type comes from the .pdf extension.
        var attachments = Enumerable.Range(1, 6)
            .Select(i => new CustomSoftwareAttachmentPayload
            {
                FileName = $"spec{i}.pdf",
                ContentType = CustomSoftwareAttachmentMimeTypes.GetContentTypeForFileName($"spec{i}.pdf"),
                ContentBase64 = Convert.ToBase64String([1, 2, 3])
            })
            .ToList();

        Assert.False(CustomSoftwareAttachmentValidator.TryValidateAttachments(attachments, out var error));
        Assert.Equal("You can attach at most 5 files.", error);
        // Removing index 5 drops spec6.pdf and leaves five files, which passes.
        attachments.RemoveAt(5);
        Assert.True(CustomSoftwareAttachmentValidator.TryValidateAttachments(attachments, out _));
        // The first main category with its own first subcategory keeps the selection valid.
        var main = CustomSoftwareRequestCategoryCatalog.MainCategories[0];
        var result = await api.SubmitCustomSoftwareRequestAsync(
            "Ann Example", email, "Example Co", main, CustomSoftwareRequestCategoryCatalog.GetSubcategoryOptions(main)[0],
            "A report generator.", "Windows", "Next quarter", attachments);

        Assert.True(result.Success, result.Message);
        // The submission is stored as one JSON line; it must carry the fifth file's name and the
        // PDF content type.
        var stored = server.Submissions().Split('\n').Single(line => line.Contains(email));
        Assert.Contains("spec5.pdf", stored);
        Assert.Contains("application/pdf", stored);
    }

    [Fact]
    public void A_request_dialog_that_sent_a_request_returns_OK_when_closed_by_the_title_bar()
    {
        var context = new ProjectContext(Path.Combine(Path.GetTempPath(), "auth-" + Guid.NewGuid().ToString("N"), "settings.json"));

        // The callback gets the form and only subscribes to Shown, so the form closes as soon as
        // it appears and the modal call returns without user input.
        DialogResult result = context.CustomSoftwareRequest.ShowDialog(null!, form => form.Shown += (_, _) =>
        {
            // As after a successful submit; the form then closes as the title-bar X closes it.
            typeof(RequestCustomSoftwareForm).GetField("_requestSubmitted", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(form, true);
            form.Close();
        });

        // With the field set, closing from the title bar yields OK instead of a cancel result.
        Assert.Equal(DialogResult.OK, result);
    }

    [Fact]
    public void An_unhandled_cancellation_on_the_UI_thread_is_logged_without_a_dialog()
    {
        var logged = new List<string>();
        // The handler logs through LogError into the list; Disable runs in finally so the handler
        // does not stay installed for later tests.
        DesktopApplicationHost.Configure(new DesktopApplicationHostOptions { LogError = (headline, _) => logged.Add(headline) });
        try
        {
            // Raises Application.ThreadException as an unhandled UI-thread exception would.
            Application.OnThreadException(new OperationCanceledException());
        }
        finally
        {
            DesktopApplicationHost.Disable();
        }

        Assert.Equal(["Operation was canceled"], logged);
        // The classifier looks through the reflection wrapper to the inner FileNotFoundException
        // and names the missing file in its message.
        var missing = ApplicationErrorClassifier.Classify(
            new TargetInvocationException(new FileNotFoundException("gone", "project.cfg")), ApplicationFailurePhase.Runtime);
        Assert.Equal("Missing File", missing.DialogTitle);
        Assert.Contains("project.cfg", missing.Message);
    }

    /// <summary>
    /// Recurses through child containers, because the form's text boxes may sit inside panels.
    /// </summary>
    private static IEnumerable<TextBox> TextBoxes(Control parent) =>
        parent.Controls.Cast<Control>().SelectMany(child => child is TextBox box ? [box] : TextBoxes(child));
}
