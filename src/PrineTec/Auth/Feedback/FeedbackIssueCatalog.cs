/*
 * Supplies the fixed list of 24 feedback issue choices, each a localized text from AuthText,
 * ending with the FeedbackIssueOther entry. FeedbackFormValidator.TryValidateIssue checks a
 * selected issue against this list.
 */
namespace PrineTec.Auth.Feedback;

public static class FeedbackIssueCatalog
{
    /// <summary>
    /// The list is built once, when the class is first used, so its texts are whatever AuthText.Get
    /// returns at that moment. A later language change does not update them, and an issue string
    /// must match these stored texts to validate.
    /// </summary>
    public static IReadOnlyList<string> Issues { get; } =
    [
        AuthText.Get(AuthTextKeys.FeedbackIssueSlowApplication),
        AuthText.Get(AuthTextKeys.FeedbackIssueDataDisplayWrong),
        AuthText.Get(AuthTextKeys.FeedbackIssueAppNotStarting),
        AuthText.Get(AuthTextKeys.FeedbackIssueFileDownloadFailed),
        AuthText.Get(AuthTextKeys.FeedbackIssueSpreadsheetNotOpening),
        AuthText.Get(AuthTextKeys.FeedbackIssueWrongReleaseBuild),
        AuthText.Get(AuthTextKeys.FeedbackIssueFrequentCrashes),
        AuthText.Get(AuthTextKeys.FeedbackIssueCalculationsNotMatching),
        AuthText.Get(AuthTextKeys.FeedbackIssueMetalTakeoffIncorrectCalls),
        AuthText.Get(AuthTextKeys.FeedbackIssueMissingOrMisplacedIcons),
        AuthText.Get(AuthTextKeys.FeedbackIssueDataNotSaving),
        AuthText.Get(AuthTextKeys.FeedbackIssueReportsNotExporting),
        AuthText.Get(AuthTextKeys.FeedbackIssueInstallationFailed),
        AuthText.Get(AuthTextKeys.FeedbackIssueLicenseExpiry),
        AuthText.Get(AuthTextKeys.FeedbackIssueLoginLogoutIssues),
        AuthText.Get(AuthTextKeys.FeedbackIssueUserAccessProblem),
        AuthText.Get(AuthTextKeys.FeedbackIssueVersionNotUpdating),
        AuthText.Get(AuthTextKeys.FeedbackIssueSlowLoadingReports),
        AuthText.Get(AuthTextKeys.FeedbackIssueLayoutDisplayIssue),
        AuthText.Get(AuthTextKeys.FeedbackIssueButtonNotWorking),
        AuthText.Get(AuthTextKeys.FeedbackIssueToolbarMissing),
        AuthText.Get(AuthTextKeys.FeedbackIssueFlangeButtonNotWorking),
        AuthText.Get(AuthTextKeys.FeedbackIssueButtonBugs),
        AuthText.Get(AuthTextKeys.FeedbackIssueOther)
    ];
}
