// Stand-in for a hidden text table that is not part of this repository: every member is its own name.
namespace PrineTec.Auth.Forms;

internal static class Strings
{
    public const string AppreciationTag = nameof(AppreciationTag);
    public const string AppreciationText = nameof(AppreciationText);
    public const string CancelButtonText = nameof(CancelButtonText);
    public const string CompanyLabel = nameof(CompanyLabel);
    public const string DefaultCompany = nameof(DefaultCompany);
    public const string DefaultEmail = nameof(DefaultEmail);
    public const string DefaultName = nameof(DefaultName);
    public const string DescriptionFieldName = nameof(DescriptionFieldName);
    public const string DescriptionLabel = nameof(DescriptionLabel);
    public const string EmailLabel = nameof(EmailLabel);
    public const string FormName = nameof(FormName);
    public const string IssueLabel = nameof(IssueLabel);
    public const string NameLabel = nameof(NameLabel);
    public const string Title = nameof(Title);
    public const string ToolNameLabel = nameof(ToolNameLabel);
}
