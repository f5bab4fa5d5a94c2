/*
 * Holds an AuthUser's name, email and company, trimmed, and reports whether all three are blank.
 */
namespace PrineTec.Auth.Services;

public readonly struct AuthRegistrationPrefill
{
    public string Name
    {
        get;
        init;
    }

    public string Email
    {
        get;
        init;
    }

    public string Company
    {
        get;
        init;
    }

    /// <summary>
    /// Each field must be non-null on the user, since Trim is called on it directly.
    /// </summary>
    public static AuthRegistrationPrefill FromUser(AuthUser user)
    {
        return new AuthRegistrationPrefill
        {
            Name = user.Name.Trim(),
            Email = user.Email.Trim(),
            Company = user.Company.Trim()
        };
    }

    /// <summary>
    /// A default instance has null fields, so it also counts as empty.
    /// </summary>
    public bool IsEmpty => string.IsNullOrWhiteSpace(Name) && string.IsNullOrWhiteSpace(Email) && string.IsNullOrWhiteSpace(Company);
}
