/*
 * Plain data holders for the auth layer: tool identity, cached user records, persisted auth
 * settings, service connection settings, the outcome of an auth action and a usage summary.
 * AuthSettings and ServiceConnectionSettings each offer a Clone that copies every field.
 * AuthSettings also builds new AuthUser objects for its list, so changing a clone's users leaves
 * the original's users untouched.
 */
namespace PrineTec.Auth;

public sealed class ToolIdentity
{
    public string ToolId { get; set; } = string.Empty;

    public string ToolName { get; set; } = string.Empty;

    public string ToolVersion { get; set; } = string.Empty;
}

public sealed class AuthUser
{
    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string Email { get; set; } = string.Empty;

    public string Company { get; set; } = string.Empty;

    public bool Verified { get; set; }

    public DateTime? VerifiedAtUtc { get; set; }

    public DateTime CreatedAtUtc { get; set; }

    public DateTime? LastLoginAtUtc { get; set; }

    public DateTime? ToolServerLoginAtUtc { get; set; }

    public string AuthorizedToolVersion { get; set; } = string.Empty;

    /// <summary>
    /// Fields are joined with separators, so "Ann", "a@b", "Co" yields "Ann <a@b>, Co".
    /// </summary>
    public string DisplayLabel => $"{Name} <{Email}>, {Company}";
}

public sealed class AuthSettings
{
    public string ToolId { get; set; } = string.Empty;

    /// <summary>
    /// Starts at the resolver's default, so a new settings object already holds a usable base
    /// address before anything is loaded.
    /// </summary>
    public string ServiceBaseUrl { get; set; } = AuthEndpointResolver.DefaultBaseUrl;

    /// <summary>
    /// Starts as an empty list, so callers can add or enumerate users without a null check.
    /// </summary>
    public List<AuthUser> CachedUsers { get; set; } = new();

    public string ActiveUserId { get; set; } = string.Empty;

    public string UserSessionToken { get; set; } = string.Empty;

    public DateTime? LastSendCodeUtc { get; set; }

    /// <summary>
    /// Copies each AuthUser field by hand instead of sharing references. Any property added to
    /// AuthUser must also be added here, or clones will carry its default value.
    /// </summary>
    public AuthSettings Clone() => new()
    {
        ToolId = ToolId,
        ServiceBaseUrl = ServiceBaseUrl,
        CachedUsers = CachedUsers.Select(user => new AuthUser
        {
            Id = user.Id,
            Name = user.Name,
            Email = user.Email,
            Company = user.Company,
            Verified = user.Verified,
            VerifiedAtUtc = user.VerifiedAtUtc,
            CreatedAtUtc = user.CreatedAtUtc,
            LastLoginAtUtc = user.LastLoginAtUtc,
            ToolServerLoginAtUtc = user.ToolServerLoginAtUtc,
            AuthorizedToolVersion = user.AuthorizedToolVersion
        }).ToList(),
        ActiveUserId = ActiveUserId,
        UserSessionToken = UserSessionToken,
        LastSendCodeUtc = LastSendCodeUtc
    };
}

public sealed class ServiceConnectionSettings
{
    public string ServiceBaseUrl { get; set; } = AuthEndpointResolver.DefaultBaseUrl;

    public string ApiKey { get; set; } = string.Empty;

    /// <summary>
    /// Both fields are strings, so this copy fully separates the clone from the original.
    /// </summary>
    public ServiceConnectionSettings Clone() => new()
    {
        ServiceBaseUrl = ServiceBaseUrl,
        ApiKey = ApiKey
    };
}

public sealed class AuthActionResult
{
    public bool Success { get; init; }

    public AuthUser? User { get; init; }

    public string Message { get; init; } = string.Empty;

    public string SessionToken { get; init; } = string.Empty;
}

public sealed class VegaAiUsageSummary
{
    public int UsedPercent { get; set; }

    public int RemainingPercent { get; set; }

    public long TotalInputTokens { get; set; }

    public long TotalOutputTokens { get; set; }

    public long EstimatedRemainingAnalysisTokens { get; set; }

    public bool IsLimitReached { get; set; }

    public bool IsWarning { get; set; }

    /// <summary>
    /// Defaults to 80 when no other value is assigned; nothing in this type links it to IsWarning.
    /// </summary>
    public int WarningThresholdPercent { get; set; } = 80;
}
