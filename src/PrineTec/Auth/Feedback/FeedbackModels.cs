/*
 * Holds default contact values, a 60-second submit cooldown, and an enum naming two cooldown
 * scopes with fixed values.
 */
namespace PrineTec.Auth.Feedback;

public static class FeedbackDefaults
{
    public const string Name = "Jane Doe";
    public const string Email = "jane.doe@company.example";
    public const string Company = "Example Company";
    public const int SubmitCooldownSeconds = 60;
}

public enum SubmitCooldownScope
{
    Feedback = 0,
    CustomSoftwareRequest = 1
}
