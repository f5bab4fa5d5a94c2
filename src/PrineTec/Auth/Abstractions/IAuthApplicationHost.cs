namespace PrineTec.Auth.Abstractions;

public interface IAuthApplicationHost
{
    /// <summary>
    /// replacementUser may be null when no other user takes over.
    /// </summary>
    void ExitForExpiredSession(bool offerAutomaticSessionStart, AuthUser? replacementUser);
    System.Windows.Forms.IWin32Window GetDialogOwner();
    string? LockedStatusMessage { get; }
    /// <summary>
    /// Returns null when no reason is given.
    /// </summary>
    string? PromptForReauthenticationReason(AuthUser user);
    /// <summary>
    /// Locks or unlocks the host; user, when given, is the signed-in user that it shows.
    /// </summary>
    void ApplyLockState(bool isLocked, AuthUser? user);
}
