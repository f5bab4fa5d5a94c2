using System.Runtime.CompilerServices;
using PrineTec.Auth.Abstractions;
using PrineTec.Auth.Forms;
using PrineTec.Auth.Services;

namespace PrineTec.Auth.Integration;

/// <summary>
/// What the sign-in gate needs from the application: the session service and the theme of the
/// sign-in forms.
/// </summary>
public sealed record AuthApplicationContext(AuthSessionService Session, IAuthDialogTheme Theme);

/// <summary>
/// Keeps the host locked until a user is signed in. Shows the evaluation notice once per host
/// before any sign-in.
/// </summary>
public static class AuthApplicationGate
{
    private static readonly ConditionalWeakTable<IAuthApplicationHost, StrongBox<bool>> EvaluationNoticeShown = new();

    /// <summary>
    /// With an active user and a stored session token, the service checks the session: accepted
    /// unlocks the host, refused ends it through ExitForExpiredSession. Without one, the sign-in
    /// forms run.
    /// </summary>
    public static async Task AuthorizeStartupAsync(
        IAuthApplicationHost host,
        AuthApplicationContext auth,
        Action<string> setStatus,
        CancellationToken cancellationToken)
    {
        var user = auth.Session.ActiveUser;
        if (user is null || !auth.Session.HasSessionToken)
        {
            await StartAuthenticateAsync(host, auth, isLocked: true, cancellationToken);
            return;
        }

        EvaluationVersionNotice.ShowIfNeeded(host, ref EvaluationNoticeShown.GetOrCreateValue(host).Value);
        setStatus($"Checking the session of {user.Name}...");
        var result = await auth.Session.ValidateSessionAsync(user, cancellationToken);
        if (result.Success)
        {
            host.ApplyLockState(false, user);
            return;
        }

        host.ExitForExpiredSession(offerAutomaticSessionStart: true, replacementUser: null);
    }

    /// <summary>
    /// Runs the sign-in forms. While unlocked, the host is first asked for a reason to sign in
    /// again, and no reason keeps the current session. A user who leaves the forms keeps the host
    /// as it was.
    /// </summary>
    public static async Task StartAuthenticateAsync(
        IAuthApplicationHost host,
        AuthApplicationContext auth,
        bool isLocked,
        CancellationToken cancellationToken)
    {
        EvaluationVersionNotice.ShowIfNeeded(host, ref EvaluationNoticeShown.GetOrCreateValue(host).Value);
        if (!isLocked && auth.Session.ActiveUser is { } current && host.PromptForReauthenticationReason(current) is null)
        {
            return;
        }

        var user = await SignInAsync(host, auth, cancellationToken);
        if (user is not null)
        {
            host.ApplyLockState(false, user);
        }
        else if (isLocked)
        {
            host.ApplyLockState(true, null);
        }
    }

    /// <summary>
    /// Alternates between the user selection (when users are cached) and the sign-in form until a
    /// user is signed in or one of them asks to exit. A cached user picked in the selection signs
    /// in with its stored session when the service accepts it, else through the sign-in form
    /// filled with its details.
    /// </summary>
    private static async Task<AuthUser?> SignInAsync(IAuthApplicationHost host, AuthApplicationContext auth, CancellationToken cancellationToken)
    {
        var session = auth.Session;
        var showSelection = session.HasCachedUsers;
        while (!cancellationToken.IsCancellationRequested)
        {
            AuthUser? prefillUser = null;
            if (showSelection)
            {
                using var selection = new UserSelectionForm(session, auth.Theme) { PreselectUserId = session.ActiveUser?.Id };
                selection.ShowDialog(host.GetDialogOwner());
                if (selection.ExitApplicationRequested)
                {
                    return null;
                }

                if (selection.SelectedUser is { } selected)
                {
                    if (selected.Id == session.ActiveUser?.Id && session.HasSessionToken &&
                        (await session.ValidateSessionAsync(selected, cancellationToken)).Success)
                    {
                        return selected;
                    }

                    prefillUser = selected;
                }
                else
                {
                    prefillUser = session.CachedUsers.FirstOrDefault(cached => cached.Id == selection.VerificationPrefillUserId);
                }
            }

            using var login = new LoginVerificationForm(session, auth.Theme);
            if (prefillUser is not null)
            {
                login.ApplyRegistrationPrefill(AuthRegistrationPrefill.FromUser(prefillUser));
            }

            login.ShowDialog(host.GetDialogOwner());
            if (login.VerifiedUser is not null || !login.UserSelectionRequested)
            {
                return login.VerifiedUser;
            }

            showSelection = true;
        }

        return null;
    }
}
