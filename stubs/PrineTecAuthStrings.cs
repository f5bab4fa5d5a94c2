// Stand-in for a hidden text table that is not part of this repository: every member is its own name.
namespace PrineTec.Auth.Forms;

internal static class PrineTecAuthStrings
{
    public const string AuthFormCooldownEnded = nameof(AuthFormCooldownEnded);
    public const string AuthFormExit = nameof(AuthFormExit);
    public const string AuthFormHintInitial = nameof(AuthFormHintInitial);
    public const string AuthFormLockKeyword1 = nameof(AuthFormLockKeyword1);
    public const string AuthFormLockKeyword2 = nameof(AuthFormLockKeyword2);
    public const string AuthFormLockKeyword3 = nameof(AuthFormLockKeyword3);
    public const string AuthFormLoggedInUsers = nameof(AuthFormLoggedInUsers);
    public const string AuthFormNextCodeInPrefix = nameof(AuthFormNextCodeInPrefix);
    public const string AuthFormProfileLoaded = nameof(AuthFormProfileLoaded);
    public const string AuthFormSecondsSuffix = nameof(AuthFormSecondsSuffix);
    public const string AuthFormSendCode = nameof(AuthFormSendCode);
    public const string AuthFormSendCodeCooldownPrefix = nameof(AuthFormSendCodeCooldownPrefix);
    public const string AuthFormSendCodeRetryIn = nameof(AuthFormSendCodeRetryIn);
    public const string AuthFormSendingCode = nameof(AuthFormSendingCode);
    public const string AuthFormTitle = nameof(AuthFormTitle);
    public const string AuthFormVerifyAccessTitle = nameof(AuthFormVerifyAccessTitle);
    public const string AuthFormVerifyCode = nameof(AuthFormVerifyCode);
    public const string AuthFormVerifyCodeRetryIn = nameof(AuthFormVerifyCodeRetryIn);
    public const string AuthFormVerifying = nameof(AuthFormVerifying);
    public const string LabelCode = nameof(LabelCode);
    public const string LabelCompany = nameof(LabelCompany);
    public const string LabelEmail = nameof(LabelEmail);
    public const string LabelFullName = nameof(LabelFullName);
    public const string PlaceholderCode = nameof(PlaceholderCode);
    public const string PlaceholderCompany = nameof(PlaceholderCompany);
    public const string PlaceholderEmail = nameof(PlaceholderEmail);
    public const string PlaceholderFullName = nameof(PlaceholderFullName);
}
