using System.Text.Json;
using PrineTec.Auth.Abstractions;

namespace PrineTec.Auth.Services;

/// <summary>
/// Signs users in through the sign-in service and keeps what it learns in the sign-in settings: the
/// users signed in on this computer, the active user with its session token, and the time of the
/// last code sent.
/// </summary>
public sealed class AuthSessionService
{
    private const int DefaultCooldownSeconds = 60;

    private readonly AuthApiClient _api;
    private readonly IAuthConfigurationStore _configuration;

    /// <summary>
    /// The cooldown from the last answer; only its start is persisted, so after a restart the
    /// default applies.
    /// </summary>
    private int _cooldownSeconds = DefaultCooldownSeconds;

    private DateTime? _verifyLockedUntilUtc;

    public AuthSessionService(AuthApiClient api, IAuthConfigurationStore configuration)
    {
        _api = api;
        _configuration = configuration;
    }

    public IReadOnlyList<AuthUser> CachedUsers => _configuration.GetSettings().CachedUsers;

    public bool HasCachedUsers => CachedUsers.Count > 0;

    /// <summary>
    /// The cached user that the stored session belongs to, also after the session token was
    /// cleared; null when none is active.
    /// </summary>
    public AuthUser? ActiveUser => FindById(_configuration.GetSettings().ActiveUserId);

    public bool HasSessionToken => !string.IsNullOrEmpty(_configuration.GetSettings().UserSessionToken);

    public AuthUser? TryFindCachedUser(string email) =>
        CachedUsers.FirstOrDefault(user => string.Equals(user.Email.Trim(), email.Trim(), StringComparison.OrdinalIgnoreCase));

    public int GetCooldownSecondsRemaining() =>
        SecondsUntil(_configuration.GetSettings().LastSendCodeUtc?.AddSeconds(_cooldownSeconds));

    public int GetVerifyLockSecondsRemaining() => SecondsUntil(_verifyLockedUntilUtc);

    public async Task<SendCodeResult> SendVerificationCodeAsync(string name, string email, string company)
    {
        SendCodeResult result;
        try
        {
            result = await _api.SendCodeAsync(name, email, company);
        }
        catch (Exception ex) when (IsServiceFailure(ex))
        {
            return new SendCodeResult { Message = Unreachable(ex) };
        }

        // A refusal that names a cooldown starts it as well, so the form counts it down.
        if (result.Success || result.CooldownSecondsRemaining > 0)
        {
            _cooldownSeconds = result.CooldownSecondsRemaining > 0 ? result.CooldownSecondsRemaining : DefaultCooldownSeconds;
            Update(settings => settings.LastSendCodeUtc = DateTime.UtcNow);
        }

        return result;
    }

    /// <summary>
    /// On success the user joins the cached users (replacing an entry with its Id or e-mail) and
    /// becomes the active user with the new session token.
    /// </summary>
    public async Task<AuthActionResult> VerifyAndCheckAccessAsync(string name, string email, string company, string code)
    {
        AuthActionResult result;
        int retryAfterSeconds;
        try
        {
            (result, retryAfterSeconds) = await _api.VerifyCodeAsync(name, email, company, code);
        }
        catch (Exception ex) when (IsServiceFailure(ex))
        {
            return new AuthActionResult { Message = Unreachable(ex) };
        }

        _verifyLockedUntilUtc = retryAfterSeconds > 0 ? DateTime.UtcNow.AddSeconds(retryAfterSeconds) : null;
        if (!result.Success || result.User is not { } user)
        {
            return result;
        }

        Update(settings =>
        {
            settings.CachedUsers.RemoveAll(cached => SameId(cached.Id, user.Id) || string.Equals(cached.Email, user.Email, StringComparison.OrdinalIgnoreCase));
            settings.CachedUsers.Add(user);
            settings.ActiveUserId = user.Id;
            settings.UserSessionToken = result.SessionToken;
        });
        return result;
    }

    /// <summary>
    /// Checks the stored session token of the user with the service. A refused token is cleared;
    /// an unreachable service leaves it stored.
    /// </summary>
    public async Task<AuthActionResult> ValidateSessionAsync(AuthUser user, CancellationToken cancellationToken)
    {
        IAuthRemoteService remote = _api;
        AuthActionResult result;
        try
        {
            result = await remote.ValidateSessionAsync(user.Name, _configuration.GetSettings().UserSessionToken, cancellationToken);
        }
        catch (Exception ex) when (IsServiceFailure(ex))
        {
            return new AuthActionResult { Message = Unreachable(ex) };
        }

        if (!result.Success)
        {
            Update(settings => settings.UserSessionToken = string.Empty);
        }

        return result;
    }

    /// <summary>
    /// Removes the user from this computer only; deleting the active user also ends its session.
    /// </summary>
    public Task<AuthActionResult> DeleteUserAsync(string userId)
    {
        if (FindById(userId) is not { } user)
        {
            return Task.FromResult(new AuthActionResult { Message = "The user is no longer stored on this computer." });
        }

        Update(settings =>
        {
            settings.CachedUsers.RemoveAll(cached => SameId(cached.Id, userId));
            if (SameId(settings.ActiveUserId, userId))
            {
                settings.ActiveUserId = string.Empty;
                settings.UserSessionToken = string.Empty;
            }
        });
        return Task.FromResult(new AuthActionResult { Success = true, User = user });
    }

    private AuthUser? FindById(string userId) =>
        string.IsNullOrEmpty(userId) ? null : CachedUsers.FirstOrDefault(user => SameId(user.Id, userId));

    private static bool SameId(string left, string right) => string.Equals(left, right, StringComparison.OrdinalIgnoreCase);

    private static int SecondsUntil(DateTime? utc) =>
        utc is null ? 0 : Math.Max(0, (int)Math.Ceiling((utc.Value - DateTime.UtcNow).TotalSeconds));

    private static bool IsServiceFailure(Exception exception) =>
        exception is HttpRequestException or TaskCanceledException or JsonException;

    private static string Unreachable(Exception exception) =>
        "The sign-in service could not be reached: " + exception.Message;

    private void Update(Action<AuthSettings> mutation)
    {
        _configuration.Update(mutation);
        _configuration.Save();
    }
}
