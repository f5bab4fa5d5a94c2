// Stand-in for a hidden text table that is not part of this repository: every member is its own name.
namespace PrineTec.Auth.Forms;

internal static class AuthStrings
{
    internal static class Buttons
    {
        public const string Close = nameof(Close);
        public const string CreateUser = nameof(CreateUser);
        public const string Delete = nameof(Delete);
        public const string Login = nameof(Login);
    }

    internal static class Common
    {
        public const string DeleteConfirmIntro = nameof(DeleteConfirmIntro);
        public const string DeleteConfirmMiddle = nameof(DeleteConfirmMiddle);
        public const string DeleteConfirmOutro = nameof(DeleteConfirmOutro);
        public const string SelectUserDelete = nameof(SelectUserDelete);
        public const string SelectUserFirst = nameof(SelectUserFirst);
    }

    internal static class Labels
    {
        public const string SelectUserHint = nameof(SelectUserHint);
        public const string SelectUserTitle = nameof(SelectUserTitle);
        public const string UserSelectionDialogTitle = nameof(UserSelectionDialogTitle);
    }

    internal static class Tags
    {
        public const string Secondary = nameof(Secondary);
        public const string Title = nameof(Title);
    }
}
