using PrineTec.Auth.Feedback;

namespace PrineTec.Auth.CustomSoftwareRequest;

/// <summary>
/// Rules of the custom software request form beyond the contact and description rules it shares
/// with the feedback form.
/// </summary>
public static class CustomSoftwareRequestFormValidator
{
    public static bool TryValidateRequiredSelection(string? mainCategory, out string error)
    {
        var valid = mainCategory is not null && CustomSoftwareRequestCategoryCatalog.MainCategories.Contains(mainCategory.Trim());
        error = valid ? string.Empty : "Choose a main category.";
        return valid;
    }

    /// <summary>
    /// The subcategory must belong to the chosen main category.
    /// </summary>
    public static bool TryValidateRequiredSelection(string? mainCategory, string? subcategory, out string error)
    {
        var valid = mainCategory is not null && subcategory is not null &&
                    CustomSoftwareRequestCategoryCatalog.IsValidSubcategory(mainCategory, subcategory);
        error = valid ? string.Empty : "Choose a subcategory of the main category.";
        return valid;
    }

    public static bool TryValidateTargetPlatform(string text, out string error) =>
        FeedbackFormValidator.TryValidateMaxLength(text, 200, "Target platform", out error);

    public static bool TryValidateTimeline(string text, out string error) =>
        FeedbackFormValidator.TryValidateMaxLength(text, 200, "Timeline", out error);
}
