// Stand-in for the sign-in library's hidden text table, which is not part of this repository: each
// key's text is its own name.
namespace PrineTec.Auth.Feedback;

internal enum AuthTextKeys
{
    FeedbackIssueAppNotStarting,
    FeedbackIssueButtonBugs,
    FeedbackIssueButtonNotWorking,
    FeedbackIssueCalculationsNotMatching,
    FeedbackIssueDataDisplayWrong,
    FeedbackIssueDataNotSaving,
    FeedbackIssueFileDownloadFailed,
    FeedbackIssueFlangeButtonNotWorking,
    FeedbackIssueFrequentCrashes,
    FeedbackIssueInstallationFailed,
    FeedbackIssueLayoutDisplayIssue,
    FeedbackIssueLicenseExpiry,
    FeedbackIssueLoginLogoutIssues,
    FeedbackIssueMetalTakeoffIncorrectCalls,
    FeedbackIssueMissingOrMisplacedIcons,
    FeedbackIssueOther,
    FeedbackIssueReportsNotExporting,
    FeedbackIssueSlowApplication,
    FeedbackIssueSlowLoadingReports,
    FeedbackIssueSpreadsheetNotOpening,
    FeedbackIssueToolbarMissing,
    FeedbackIssueUserAccessProblem,
    FeedbackIssueVersionNotUpdating,
    FeedbackIssueWrongReleaseBuild,
    FeedbackValidationCharactersSuffix,
    FeedbackValidationChooseIssue,
    FeedbackValidationExceedsMaxSuffix,
    FeedbackValidationFieldRequired,
    FeedbackValidationFieldTooLong,
    FeedbackValidationInvalidIssue,
    FeedbackValidationSenderEmailInvalid,
    FeedbackValidationSenderEmailRequired,
    FeedbackValidationSenderEmailTooLong,
    FeedbackValidationSenderNameTooLong,
    FeedbackValidationSenderPhoneRequired,
    FeedbackValidationSenderPhoneTooLong,
}

internal static class AuthText
{
    public static string Get(AuthTextKeys key) => key.ToString();
}
