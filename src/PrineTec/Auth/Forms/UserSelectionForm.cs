/*
 * Shows the users cached by an AuthSessionService in a modal dialog and reports the user's choice
 * back through public flags instead of acting on it. OnShown applies the theme and fills the list.
 * The Login and Delete buttons validate the selected entry through AuthUserValidator before
 * acting. A successful login sets SelectedUser with DialogResult.OK, and registration sets both
 * request flags with DialogResult.Retry. Any other close that is not cancelled marks
 * ExitApplicationRequested. Deleting awaits the service while the dialog is locked, then reloads
 * the list, or switches to registration when no users remain.
 */
using PrineTec.Auth.Abstractions;
using PrineTec.Auth.Services;
using PrineTec.Auth.Utilities;

namespace PrineTec.Auth.Forms;

/// <summary>
/// User Selection Form
/// </summary>
public class UserSelectionForm : Form
{
    private readonly AuthSessionService _auth;
    private readonly IAuthDialogTheme _theme;
    /// <summary>
    /// Set only around the awaited delete; OnFormClosing reads it to cancel any close attempt in
    /// the meantime.
    /// </summary>
    private bool _deleteInProgress;
    private System.ComponentModel.IContainer? components;
    private TableLayoutPanel layoutRoot;
    private Label lblTitle;
    private ListBox lstUsers;
    private Panel pnlHint;
    private Label lblHint;
    private TableLayoutPanel layoutButtons;
    private Button btnLogin;
    private Button btnCreateNew;
    private Button btnDeleteUser;
    private Button btnClose;

    public UserSelectionForm(AuthSessionService auth, IAuthDialogTheme theme)
    {
        _auth = auth;
        _theme = theme;
        InitializeComponent();
    }

    /// <summary>
    /// Set only by a successful login, so it stays null whenever the dialog closes any other way.
    /// </summary>
    public AuthUser? SelectedUser { get; private set; }
    public bool CreateNewUserRequested { get; private set; }
    public bool VerificationFormRequested { get; private set; }
    public bool ExitApplicationRequested { get; private set; }
    public string? VerificationPrefillUserId { get; private set; }

    /// <summary>
    /// LoadUsers reads this each time it rebuilds the list. An Id that matches no user leaves the
    /// list with no selection rather than falling back to the first entry.
    /// </summary>
    public string? PreselectUserId { get; set; }

    protected override void OnShown(EventArgs e)
    {
        // The font scale is updated before any UiSpacing.Scale call, so the list's minimum height is
        // scaled with the current font.
        UiSpacing.UseScaleFont(Font);
        base.OnShown(e);
        _theme.Apply(this);
        lstUsers.MinimumSize = new Size(0, UiSpacing.Scale(160));
        ApplySolidListBoxStyle();
        ApplyThemeColors();
        ApplyThemedButton(btnLogin, true);
        ApplyThemedButton(btnCreateNew, false);
        ApplyThemedButton(btnDeleteUser, false);
        ApplyThemedButton(btnClose, false);
        LoadUsers();
    }

    private void ApplySolidListBoxStyle()
    {
        // OnShown runs this after _theme.Apply, so these fixed colors override whatever the theme
        // set on the list.
        lstUsers.BackColor = Color.White;
        lstUsers.ForeColor = Color.FromArgb(24, 28, 36);
        lstUsers.BorderStyle = BorderStyle.FixedSingle;
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // The title-bar X cannot close the dialog while a delete is awaited, as the disabled
        // buttons cannot.
        if (_deleteInProgress)
        {
            e.Cancel = true;
            return;
        }

        // OK comes from login and Retry from registration. Every other result, such as a title-bar
        // close, counts as a request to leave the application.
        if (DialogResult != DialogResult.OK
            && DialogResult != DialogResult.Retry
            && !VerificationFormRequested)
        {
            ExitApplicationRequested = true;
        }

        base.OnFormClosing(e);
    }

    /// <summary>
    /// Application Theme Colors
    /// </summary>
    private void ApplyThemeColors()
    {
        AuthPanelColors colors = _theme.GetPanelColors();
        pnlHint.BackColor = colors.Background;
        lblHint.BackColor = colors.Background;
        lblHint.ForeColor = colors.Foreground;
    }

    /// <summary>
    /// Application Theme Button
    /// </summary>
    /// <param name="button"></param>
    /// <param name="accent"></param>
    private void ApplyThemedButton(Button button, bool accent)
    {
        _theme.Apply(button, accent);
    }

    private void LoadUsers()
    {
        lstUsers.Items.Clear();
        foreach (AuthUser user in _auth.CachedUsers)
        {
            lstUsers.Items.Add(user);
        }

        // The list shows each user's DisplayLabel property rather than the object's ToString text.
        lstUsers.DisplayMember = nameof(AuthUser.DisplayLabel);
        // Delete is enabled only while the list has entries; Login and Create are left as they
        // are.
        btnDeleteUser.Enabled = lstUsers.Items.Count > 0;

        if (!string.IsNullOrWhiteSpace(PreselectUserId))
        {
            for (int i = 0; i < lstUsers.Items.Count; i++)
            {
                // Ids are matched ignoring case, so a PreselectUserId of "ABC" selects a user
                // whose Id is "abc".
                if (lstUsers.Items[i] is AuthUser user
                    && string.Equals(user.Id, PreselectUserId, StringComparison.OrdinalIgnoreCase))
                {
                    lstUsers.SelectedIndex = i;
                    return;
                }
            }

            return;
        }

        if (lstUsers.Items.Count > 0)
        {
            lstUsers.SelectedIndex = 0;
        }
    }

    private void OpenRegistration()
    {
        // Null when nothing is selected, so the registration flow then gets no prefill Id.
        VerificationPrefillUserId = (lstUsers.SelectedItem as AuthUser)?.Id;
        CreateNewUserRequested = true;
        VerificationFormRequested = true;
        DialogResult = DialogResult.Retry;
        Close();
    }

    private void btnLogin_Click(object? sender, EventArgs e)
    {
        AuthUser? selected = lstUsers.SelectedItem as AuthUser;
        if (selected is null)
        {
            MessageBox.Show(this, AuthStrings.Common.SelectUserFirst, AuthStrings.Buttons.Login, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // Validation runs against the current cache. On failure the list is rebuilt so that it
        // shows the cache as it is now.
        if (!AuthUserValidator.TryPrepareForAction(_auth.CachedUsers, selected, out string? validationMessage))
        {
            MessageBox.Show(this, validationMessage, AuthStrings.Buttons.Login, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            LoadUsers();
            return;
        }

        SelectedUser = selected;
        DialogResult = DialogResult.OK;
        Close();
    }

    private void btnCreateNew_Click(object? sender, EventArgs e)
    {
        OpenRegistration();
    }

    private async void btnDeleteUser_Click(object? sender, EventArgs e)
    {
        AuthUser? selected = lstUsers.SelectedItem as AuthUser;
        if (selected is null)
        {
            MessageBox.Show(this, AuthStrings.Common.SelectUserDelete, AuthStrings.Buttons.Delete, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // This overload hands back the cached entry for the Id. That entry replaces the list item,
        // so the confirmation text and the delete both use it.
        if (!AuthUserValidator.TryPrepareForAction(_auth.CachedUsers, selected.Id, out AuthUser prepared, out string? prepareError))
        {
            MessageBox.Show(this, prepareError!, AuthStrings.Buttons.Delete, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            LoadUsers();
            return;
        }

        selected = prepared;

        // Button2 makes No the default, so pressing Enter does not confirm the delete.
        DialogResult confirm = MessageBox.Show(
            this,
            $"{AuthStrings.Common.DeleteConfirmIntro}{selected.Name}{AuthStrings.Common.DeleteConfirmMiddle}{selected.Email}{AuthStrings.Common.DeleteConfirmOutro}",
            AuthStrings.Buttons.Delete,
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Warning,
            MessageBoxDefaultButton.Button2);

        if (confirm != DialogResult.Yes)
        {
            return;
        }

        // Every action button stays disabled while the delete is awaited, and OnFormClosing refuses
        // the title-bar X, so the dialog cannot close or start another action while the request is
        // in progress.
        btnDeleteUser.Enabled = false;
        btnLogin.Enabled = false;
        btnCreateNew.Enabled = false;
        btnClose.Enabled = false;

        _deleteInProgress = true;
        // ConfigureAwait(true) resumes on the UI thread, which the control updates below need.
        AuthActionResult result = await _auth.DeleteUserAsync(selected.Id).ConfigureAwait(true);
        _deleteInProgress = false;
        if (!result.Success)
        {
            MessageBox.Show(this, result.Message, AuthStrings.Buttons.Delete, MessageBoxButtons.OK, MessageBoxIcon.Error);
            // After a failed delete all four buttons come back, and the list is not reloaded, so
            // the selection stays where it was.
            btnDeleteUser.Enabled = true;
            btnLogin.Enabled = true;
            btnCreateNew.Enabled = true;
            btnClose.Enabled = true;
            return;
        }

        // Once the last cached user is deleted, the dialog switches to registration instead of
        // showing an empty list. The emptied list gives no prefill Id.
        if (!_auth.HasCachedUsers)
        {
            LoadUsers();
            OpenRegistration();
            return;
        }

        // LoadUsers re-enables Delete from the item count, so only the other three buttons are
        // restored here.
        LoadUsers();
        btnLogin.Enabled = true;
        btnCreateNew.Enabled = true;
        btnClose.Enabled = true;
    }

    private void btnClose_Click(object? sender, EventArgs e)
    {
        // Escape also arrives here, because btnClose is the form's CancelButton.
        ExitApplicationRequested = true;
        DialogResult = DialogResult.Cancel;
        Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components is not null) components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds a four-row layout in which the title and hint size to their content and the list
    /// takes the remaining height. In the button row, the 100% third column pushes Create and Close
    /// to the right edge. AcceptButton lets Enter trigger Login.
    /// </summary>
    private void InitializeComponent()
    {
        layoutRoot = new TableLayoutPanel();
        lblTitle = new Label();
        lstUsers = new ListBox();
        pnlHint = new Panel();
        lblHint = new Label();
        layoutButtons = new TableLayoutPanel();
        btnLogin = new Button();
        btnCreateNew = new Button();
        btnDeleteUser = new Button();
        btnClose = new Button();
        layoutRoot.SuspendLayout();
        pnlHint.SuspendLayout();
        layoutButtons.SuspendLayout();
        SuspendLayout();
        // 
        // UserSelectionForm
        // 
        Text = AuthStrings.Labels.UserSelectionDialogTitle;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        ShowIcon = false;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(484, 404);
        ShowInTaskbar = false;
        AutoValidate = AutoValidate.Disable;
        // 
        // layoutRoot
        // 
        layoutRoot.ColumnCount = 1;
        layoutRoot.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        layoutRoot.Controls.Add(lblTitle, 0, 0);
        layoutRoot.Controls.Add(lstUsers, 0, 1);
        layoutRoot.Controls.Add(pnlHint, 0, 2);
        layoutRoot.Controls.Add(layoutButtons, 0, 3);
        layoutRoot.Dock = DockStyle.Fill;
        layoutRoot.Padding = UiSpacing.Pad(20);
        layoutRoot.RowCount = 4;
        layoutRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layoutRoot.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        layoutRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layoutRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        // 
        // lblTitle
        // 
        lblTitle.AutoSize = true;
        lblTitle.Dock = DockStyle.Fill;
        lblTitle.Margin = UiSpacing.Scale(0, 0, 0, 12);
        lblTitle.Tag = AuthStrings.Tags.Title;
        lblTitle.Text = AuthStrings.Labels.SelectUserTitle;
        lblTitle.TextAlign = ContentAlignment.MiddleLeft;
        lblTitle.UseCompatibleTextRendering = true;
        // 
        // lstUsers
        // 
        lstUsers.Dock = DockStyle.Fill;
        lstUsers.FormattingEnabled = true;
        lstUsers.IntegralHeight = false;
        lstUsers.Margin = UiSpacing.Scale(0, 0, 0, 10);
        // 
        // pnlHint
        // 
        pnlHint.AutoSize = true;
        pnlHint.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        pnlHint.BorderStyle = BorderStyle.FixedSingle;
        pnlHint.Controls.Add(lblHint);
        pnlHint.Dock = DockStyle.Fill;
        pnlHint.Margin = UiSpacing.Scale(0, 0, 0, 18);
        pnlHint.Padding = UiSpacing.Scale(12, 10, 12, 10);
        // 
        // lblHint
        // 
        lblHint.AutoSize = true;
        lblHint.Dock = DockStyle.Fill;
        lblHint.Tag = AuthStrings.Tags.Secondary;
        lblHint.Text = AuthStrings.Labels.SelectUserHint;
        lblHint.TextAlign = ContentAlignment.MiddleLeft;
        lblHint.UseCompatibleTextRendering = true;
        // 
        // layoutButtons
        // 
        layoutButtons.AutoSize = true;
        layoutButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        layoutButtons.ColumnCount = 5;
        layoutButtons.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        layoutButtons.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        layoutButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        layoutButtons.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        layoutButtons.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        layoutButtons.Controls.Add(btnDeleteUser, 0, 0);
        layoutButtons.Controls.Add(btnLogin, 1, 0);
        layoutButtons.Controls.Add(btnCreateNew, 3, 0);
        layoutButtons.Controls.Add(btnClose, 4, 0);
        layoutButtons.Dock = DockStyle.Fill;
        layoutButtons.Margin = UiSpacing.Pad(0);
        layoutButtons.RowCount = 1;
        layoutButtons.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        // 
        // btnDeleteUser
        // 
        btnDeleteUser.Text = AuthStrings.Buttons.Delete;
        btnDeleteUser.UseVisualStyleBackColor = true;
        btnDeleteUser.Click += btnDeleteUser_Click;
        // 
        // btnLogin
        // 
        btnLogin.Margin = UiSpacing.Scale(10, 0, 0, 0);
        btnLogin.Text = AuthStrings.Buttons.Login;
        btnLogin.UseVisualStyleBackColor = true;
        btnLogin.Click += btnLogin_Click;
        // 
        // btnCreateNew
        // 
        btnCreateNew.Text = AuthStrings.Buttons.CreateUser;
        btnCreateNew.UseVisualStyleBackColor = true;
        btnCreateNew.Click += btnCreateNew_Click;
        // 
        // btnClose
        // 
        btnClose.Margin = UiSpacing.Scale(10, 0, 0, 0);
        btnClose.Text = AuthStrings.Buttons.Close;
        btnClose.UseVisualStyleBackColor = true;
        btnClose.Click += btnClose_Click;
        // 
        // Controls
        // 
        Controls.Add(layoutRoot);
        AcceptButton = btnLogin;
        CancelButton = btnClose;
        layoutRoot.ResumeLayout(false);
        layoutRoot.PerformLayout();
        pnlHint.ResumeLayout(false);
        pnlHint.PerformLayout();
        layoutButtons.ResumeLayout(false);
        layoutButtons.PerformLayout();
        ResumeLayout(false);
    }
}
