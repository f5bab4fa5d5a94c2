namespace PrineTec.Auth.Services;

/// <summary>
/// Checks users against the users cached on this computer before the sign-in forms act on them. Ids
/// and e-mail addresses are compared ignoring case.
/// </summary>
public static class AuthUserValidator
{
    /// <summary>
    /// An e-mail passes when no user is cached yet or a cached user has it.
    /// </summary>
    public static bool TryValidatePresence(IReadOnlyList<AuthUser> cachedUsers, string email, out string message)
    {
        var present = cachedUsers.Count == 0 ||
                      cachedUsers.Any(user => string.Equals(user.Email.Trim(), email.Trim(), StringComparison.OrdinalIgnoreCase));
        message = present ? string.Empty : "No user signed in on this computer has this e-mail address.";
        return present;
    }

    public static bool TryPrepareForAction(IReadOnlyList<AuthUser> cachedUsers, AuthUser selected, out string? message) =>
        TryPrepareForAction(cachedUsers, selected.Id, out _, out message);

    /// <summary>
    /// prepared is the cached record of the user with this Id; it fails when the user has left the
    /// cache.
    /// </summary>
    public static bool TryPrepareForAction(IReadOnlyList<AuthUser> cachedUsers, string userId, out AuthUser prepared, out string? message)
    {
        prepared = cachedUsers.FirstOrDefault(user => string.Equals(user.Id, userId, StringComparison.OrdinalIgnoreCase))!;
        message = prepared is null ? "The selected user is no longer stored on this computer." : null;
        return prepared is not null;
    }
}
