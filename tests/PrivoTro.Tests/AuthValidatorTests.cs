/*
 * Checks the validators and the submit cooldown tracker directly, with no server or form involved.
 * The areas covered are the sign-in fields, the feedback fields and issue, the rule on emails once
 * users are cached, custom-software categories, text lengths, attachment size, and per-scope
 * cooldowns. Feedback validators return AuthText keys, which the stub text table turns into their
 * names, so errors are compared with nameof.
 */
using PrineTec.Auth;
using PrineTec.Auth.CustomSoftwareRequest;
using PrineTec.Auth.Feedback;
using PrineTec.Auth.Services;

namespace PrivoTro.Tests;

/// <summary>
/// The field rules and cooldowns that the sign-in, feedback and request forms rest on.
/// </summary>
public sealed class AuthValidatorTests
{
    [Fact]
    public void The_sign_in_form_requires_its_fields_a_plain_address_and_six_ascii_digits()
    {
        // A name of spaces only is refused and comes with a message.
        Assert.False(LoginFormValidator.IsValidName("  ", out var message));
        Assert.NotEmpty(message);
        Assert.False(LoginFormValidator.IsValidCompany(new string('c', 151), out _));
        // Surrounding spaces are accepted on an address, but a display-name form and an address
        // without @ are not.
        Assert.True(LoginFormValidator.IsValidEmail(" ann@example.com ", out _));
        Assert.False(LoginFormValidator.IsValidEmail("Ann <ann@example.com>", out _));
        Assert.False(LoginFormValidator.IsValidEmail("ann.example.com", out _));
        // The code is taken as exactly six digits; a leading zero is kept, and five digits are
        // refused.
        Assert.True(LoginFormValidator.IsValidCode("012345", out _));
        Assert.False(LoginFormValidator.IsValidCode("12345", out _));
        // Six non-ASCII digits are refused even though they are Unicode digits.
        Assert.False(LoginFormValidator.IsValidCode("١٢٣٤٥٦", out _));
    }

    [Fact]
    public void The_feedback_email_is_checked_as_an_address_and_the_issue_against_the_catalog()
    {
        Assert.False(FeedbackFormValidator.TryValidateSenderEmail("not an address", out var error));
        Assert.Equal(nameof(AuthTextKeys.FeedbackValidationSenderEmailInvalid), error);
        // An empty sender name passes, as does a phone number with a plus sign and spaces.
        Assert.True(FeedbackFormValidator.TryValidateSenderName(string.Empty, out _));
        Assert.True(FeedbackFormValidator.TryValidateSenderPhone("+49 30 1234567", out _));
        // An issue text that is not in the catalog is refused with the invalid-issue key.
        Assert.False(FeedbackFormValidator.TryValidateIssue("Something else", out error));
        Assert.Equal(nameof(AuthTextKeys.FeedbackValidationInvalidIssue), error);
        Assert.False(FeedbackFormValidator.TryValidateDetailedMessage(" ", out error, "Description"));
        // The field name passed in is put in front of the key's name, giving "Description"
        // followed by the key.
        Assert.Equal("Description" + nameof(AuthTextKeys.FeedbackValidationFieldRequired), error);
    }

    [Fact]
    public void A_signed_in_email_must_be_cached_once_any_user_is()
    {
        var cached = new List<AuthUser> { new() { Id = "a", Email = "ann@example.com" } };

        // With no cached users, any address passes.
        Assert.True(AuthUserValidator.TryValidatePresence([], "new@example.com", out _));
        // Once a user is cached, an address must match a cached one, ignoring case; an unknown one
        // fails with a message.
        Assert.True(AuthUserValidator.TryValidatePresence(cached, "ANN@example.com", out _));
        Assert.False(AuthUserValidator.TryValidatePresence(cached, "new@example.com", out var message));
        Assert.NotEmpty(message);
    }

    [Fact]
    public void A_subcategory_must_belong_to_its_main_category_and_free_text_fits_its_box()
    {
        var main = CustomSoftwareRequestCategoryCatalog.MainCategories;
        // A subcategory taken from the second main category, used below with the first.
        var foreign = CustomSoftwareRequestCategoryCatalog.GetSubcategoryOptions(main[1])[0];

        // A missing main category is refused, and so is a subcategory from another category;
        // "Other" passes with the first.
        Assert.False(CustomSoftwareRequestFormValidator.TryValidateRequiredSelection(null, out _));
        Assert.False(CustomSoftwareRequestFormValidator.TryValidateRequiredSelection(main[0], foreign, out _));
        Assert.True(CustomSoftwareRequestFormValidator.TryValidateRequiredSelection(main[0], "Other", out _));
        // 201 characters is refused for the target platform, while an empty timeline passes.
        Assert.False(CustomSoftwareRequestFormValidator.TryValidateTargetPlatform(new string('x', 201), out _));
        Assert.True(CustomSoftwareRequestFormValidator.TryValidateTimeline(string.Empty, out _));
        // A size equal to the limit passes and one byte more fails; the 1L keeps the sum in long
        // arithmetic.
        Assert.True(CustomSoftwareAttachmentValidator.TryValidateAttachmentSizeBytes(CustomSoftwareRequestLimits.MaxAttachmentSizeBytes, out _));
        Assert.False(CustomSoftwareAttachmentValidator.TryValidateAttachmentSizeBytes(CustomSoftwareRequestLimits.MaxAttachmentSizeBytes + 1L, out _));
    }

    [Fact]
    public void A_submit_starts_the_cooldown_of_its_own_scope_only()
    {
        SubmitCooldownTracker.MarkSubmitted(SubmitCooldownScope.Feedback);

        // Right after the mark, the Feedback scope has 59 to 60 s left, while the request scope
        // stays at 0.
        Assert.InRange(SubmitCooldownTracker.GetRemainingSeconds(SubmitCooldownScope.Feedback), 59, 60);
        Assert.Equal(0, SubmitCooldownTracker.GetRemainingSeconds(SubmitCooldownScope.CustomSoftwareRequest));
    }
}
