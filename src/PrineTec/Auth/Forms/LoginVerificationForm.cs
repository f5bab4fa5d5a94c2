/*
 * Runs a modal sign-in dialog that collects a name, e-mail, company and a numeric code, asks
 * AuthSessionService to send and then verify the code, and reports the outcome through
 * VerifiedUser, UserSelectionRequested, ExitApplicationRequested and DialogResult. Cooldown and
 * verification-lock seconds are read from the service, and a one-second timer polls them to
 * rewrite button captions and status text, re-enabling sending once both reach zero. A status set
 * as persistent locks the status box, so the timer only appends counters to its first line instead
 * of replacing it. Fields are validated only from the button handlers, because automatic
 * validation is disabled.
 */
using System.ComponentModel;
using PrineTec.Auth.Abstractions;
using PrineTec.Auth.Services;
using PrineTec.Auth.Utilities;

namespace PrineTec.Auth.Forms;

/// <summary>
/// Shared registration/sign-in window used by WinForms and WPF.
/// </summary>
public class LoginVerificationForm : Form
{
    /// <summary>
    /// Owns the send/verify calls and is the source of the cooldown, verify-lock and cached-user
    /// data polled by OnShown, the timer and RefreshDynamicText.
    /// </summary>
    private readonly AuthSessionService _auth;
    private readonly IAuthDialogTheme _theme;
    /// <summary>
    /// Shows per-field error icons; each field's marker is cleared as soon as its text changes.
    /// </summary>
    private readonly ErrorProvider _errors = new();

    /// <summary>
    /// Seconds left before another code may be sent, reloaded from the service on every tick and
    /// refresh.
    /// </summary>
    private int _cooldownRemaining;
    /// <summary>
    /// True while the current status came from SetStatus with persistent set; the timer then keeps
    /// that message instead of writing a plain countdown.
    /// </summary>
    private bool _statusLocked;
    /// <summary>
    /// Last text given to SetStatus; ApplyRegistrationPrefill sets it directly so OnShown can
    /// display it.
    /// </summary>
    private string _statusMessage = PrineTecAuthStrings.AuthFormHintInitial;
    // Whether the last attempt to send a code returned AlreadyRegistered as its reason.
    // The message text is not relied on, because it is localized and may change.
    private bool _lastSendAlreadyRegistered;

    // Whether the form was filled with the data of a profile found in the cache (prefill).
    // If so, verification skips the local check of the e-mail against the cache and leaves the
    // decision to the server.
    private bool _profilePrefilledFromCache;

    private TableLayoutPanel layoutRoot = null!;
    private Label lblTitle = null!;
    private TableLayoutPanel fieldRowName = null!;
    private Label lblName = null!;
    private TextBox txtName = null!;
    private TableLayoutPanel fieldRowEmail = null!;
    private Label lblEmail = null!;
    private TextBox txtEmail = null!;
    private TableLayoutPanel fieldRowCompany = null!;
    private Label lblCompany = null!;
    private TextBox txtCompany = null!;
    private TableLayoutPanel fieldRowCode = null!;
    private Label lblCode = null!;
    private TextBox txtCode = null!;
    private Panel pnlStatus = null!;
    private TextBox txtStatus = null!;
    private TableLayoutPanel buttonLayout = null!;
    private Button btnSendCode = null!;
    private Button btnVerify = null!;
    private Button btnSelectUser = null!;
    private Button btnExit = null!;
    /// <summary>
    /// Ticks every 1000 ms while a cooldown or verify lock is running; started by OnShown and
    /// BtnSendCode_Click, stopped by its own tick.
    /// </summary>
    private System.Windows.Forms.Timer cooldownTimer = null!;
    /// <summary>
    /// Container that owns cooldownTimer, so Dispose releases the timer through it.
    /// </summary>
    private IContainer components = null!;

    /// <param name="auth">Session service used to send and verify codes.</param>
    /// <param name="theme">Implementation of the colours and button styles (WinForms or WPF).</param>
    public LoginVerificationForm(AuthSessionService auth, IAuthDialogTheme theme)
    {
        _auth = auth;
        _theme = theme;
        // Must run before InitializeEvents, which attaches handlers to the text boxes created
        // here.
        InitializeComponent();
        InitializeEvents();
    }

    /// <summary>The verified user profile. Null if verification failed or the form was closed.</summary>
    public AuthUser? VerifiedUser { get; private set; }

    /// <summary>True when the user clicked the button to pick a profile from the local cache.</summary>
    public bool UserSelectionRequested { get; private set; }

    /// <summary>True when the user closed the sign-in window without full access.</summary>
    public bool ExitApplicationRequested { get; private set; }

    /// <summary>
    /// Once the window is shown, syncs the scale with the font, applies the theme
    /// and refreshes the buttons and the status message.
    /// </summary>
    protected override void OnShown(EventArgs e)
    {
        // Runs first so the UiSpacing.Scale values below use the scale of the form's current font.
        UiSpacing.UseScaleFont(this.Font);
        base.OnShown(e);
        // The whole-form theme runs first; ApplyTheme and StyleActionButton then override the
        // status panel and button colours it set.
        _theme.Apply(this);
        pnlStatus.MinimumSize = new Size(0, UiSpacing.Scale(120));
        ApplyTheme();
        StyleActionButton(btnVerify, accent: true);
        StyleActionButton(btnSendCode, accent: false);
        StyleActionButton(btnSelectUser, accent: false);
        StyleActionButton(btnExit, accent: false);
        // The cached-profile button is shown only when the service has cached users;
        // RefreshButtonPanelLayout then rebuilds the row with or without it.
        btnSelectUser.Visible = _auth.HasCachedUsers;
        btnSelectUser.Enabled = _auth.HasCachedUsers;
        RefreshButtonPanelLayout();
        _cooldownRemaining = _auth.GetCooldownSecondsRemaining();
        var verifyLockSeconds = _auth.GetVerifyLockSecondsRemaining();
        // With a cooldown the status shows the send countdown; with only a verify lock the status
        // keeps its text and just the button captions count down.
        if (_cooldownRemaining > 0 || verifyLockSeconds > 0)
        {
            if (_cooldownRemaining > 0)
            {
                _statusLocked = false;
                SetStatus(
                    $"{PrineTecAuthStrings.AuthFormSendCodeCooldownPrefix}{_cooldownRemaining}{PrineTecAuthStrings.AuthFormSecondsSuffix}",
                    isError: true);
            }

            cooldownTimer.Start();
        }
        else
        {
            // Shows either the initial hint or the message stored by ApplyRegistrationPrefill if
            // it ran before the form was shown.
            SetStatus(_statusMessage);
        }

        RefreshDynamicText();
    }

    private void InitializeEvents()
    {
        _errors.ContainerControl = this;
        _errors.BlinkStyle = ErrorBlinkStyle.NeverBlink;

        // Caps follow common limits; 254 matches the usual maximum e-mail address length, and the
        // code box takes at most 6 characters.
        txtName.MaxLength = 100;
        txtEmail.MaxLength = 254;
        txtCompany.MaxLength = 150;
        txtCode.MaxLength = 6;

        txtName.TextChanged += (_, _) => _errors.SetError(txtName, string.Empty);
        txtEmail.TextChanged += (_, _) => _errors.SetError(txtEmail, string.Empty);
        txtCompany.TextChanged += (_, _) => _errors.SetError(txtCompany, string.Empty);
        txtCode.TextChanged += (_, _) => _errors.SetError(txtCode, string.Empty);
        // Drops any typed non-digit while letting control characters such as Backspace through.
        txtCode.KeyPress += (_, e) =>
        {
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
                e.Handled = true;
        };
    }

    private void StyleActionButton(Button button, bool accent)
    {
        _theme.Apply(button, accent);
        // Disabled non-accent buttons get a dimmed foreground blended halfway toward 90; a
        // foreground of (200, 200, 200) becomes (145, 145, 145).
        if (!button.Enabled && !accent)
        {
            var colors = _theme.GetPanelColors();
            button.ForeColor = Color.FromArgb(
                (colors.Foreground.R + 90) / 2,
                (colors.Foreground.G + 90) / 2,
                (colors.Foreground.B + 90) / 2);
        }
    }

    private void RefreshButtonPanelLayout()
    {
        // Marshals onto the UI thread when called from elsewhere, as SetStatus and
        // RefreshDynamicText also do.
        if (InvokeRequired)
        {
            BeginInvoke(new Action(RefreshButtonPanelLayout));
            return;
        }

        var visibleButtons = new List<Button>
        {
            btnSendCode,
            btnVerify,
        };
        if (btnSelectUser.Visible)
            visibleButtons.Add(btnSelectUser);
        visibleButtons.Add(btnExit);

        buttonLayout.SuspendLayout();
        buttonLayout.Controls.Clear();
        buttonLayout.ColumnStyles.Clear();

        // Buttons alternate with stretching spacer columns; four buttons give seven columns (auto,
        // 100%, auto, 100%, auto, 100%, auto), so the three spacers split the free width equally
        // and spread the buttons across the row.
        buttonLayout.ColumnCount = visibleButtons.Count * 2 - 1;

        var columnIndex = 0;
        for (var i = 0; i < visibleButtons.Count; i++)
        {
            var button = visibleButtons[i];
            button.AutoSize = true;
            button.Dock = DockStyle.None;
            button.Margin = Padding.Empty;
            buttonLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            buttonLayout.Controls.Add(button, columnIndex++, 0);

            if (i < visibleButtons.Count - 1)
            {
                buttonLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
                columnIndex++;
            }
        }

        buttonLayout.ResumeLayout(performLayout: true);
    }

    private void ApplyTheme()
    {
        var colors = _theme.GetPanelColors();
        pnlStatus.BackColor = colors.Background;
        txtStatus.BackColor = colors.Background;
        txtStatus.ForeColor = colors.Foreground;
    }

    private void SetStatus(string message, bool isError = false, bool persistent = false)
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() => SetStatus(message, isError, persistent)));
            return;
        }

        // Blank or whitespace messages fall back to the initial hint, so the status box is never
        // empty.
        _statusMessage = string.IsNullOrWhiteSpace(message) ? PrineTecAuthStrings.AuthFormHintInitial : message;
        _statusLocked = persistent;
        txtStatus.Text = _statusMessage;
        txtStatus.ForeColor = isError
            ? Color.FromArgb(255, 130, 130)
            : _theme.GetPanelColors().Foreground;
        // Clears any selection and keeps the read-only multiline box showing its first line.
        txtStatus.SelectionStart = 0;
        txtStatus.SelectionLength = 0;
        txtStatus.Refresh();
    }

    private bool ValidateRegistrationProfile(bool showErrors)
    {
        // Uses non-short-circuit & so all three validators run and every invalid field gets its
        // error icon, not only the first.
        return ValidateName(showErrors) &
               ValidateEmail(showErrors) &
               ValidateCompany(showErrors);
    }

    private bool ValidateName(bool showErrors, CancelEventArgs? e = null)
    {
        if (!LoginFormValidator.IsValidName(txtName.Text, out var message))
            return FailField(txtName, message, showErrors, e);
        _errors.SetError(txtName, string.Empty);
        return true;
    }

    private bool ValidateEmail(bool showErrors, CancelEventArgs? e = null)
    {
        if (!LoginFormValidator.IsValidEmail(txtEmail.Text, out var message))
            return FailField(txtEmail, message, showErrors, e);
        _errors.SetError(txtEmail, string.Empty);
        return true;
    }

    private bool ValidateCompany(bool showErrors, CancelEventArgs? e = null)
    {
        if (!LoginFormValidator.IsValidCompany(txtCompany.Text, out var message))
            return FailField(txtCompany, message, showErrors, e);
        _errors.SetError(txtCompany, string.Empty);
        return true;
    }

    private bool ValidateCode(bool showErrors, CancelEventArgs? e = null)
    {
        if (!LoginFormValidator.IsValidCode(txtCode.Text, out var message))
            return FailField(txtCode, message, showErrors, e);
        _errors.SetError(txtCode, string.Empty);
        return true;
    }

    /// <summary>
    /// Always returns false so callers can return its result; the status box gets the message only
    /// when showErrors is set, and a passed CancelEventArgs is cancelled.
    /// </summary>
    private bool FailField(TextBox field, string message, bool showErrors, CancelEventArgs? e)
    {
        _errors.SetError(field, message);
        if (showErrors)
            SetStatus(message, isError: true, persistent: true);
        if (e is not null)
            e.Cancel = true;
        return false;
    }

    private void BtnExit_Click(object? sender, EventArgs e)
    {
        RequestExitApplication();
    }

    /// <summary>
    /// Retry tells the caller to show the cached-profile picker; the flag keeps OnFormClosing from
    /// treating this close as an exit.
    /// </summary>
    private void BtnSelectUser_Click(object? sender, EventArgs e)
    {
        UserSelectionRequested = true;
        DialogResult = DialogResult.Retry;
        Close();
    }

    private void RequestExitApplication()
    {
        ExitApplicationRequested = true;
        DialogResult = DialogResult.Cancel;
        Close();
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // Any close other than OK or a profile-selection request, including the title-bar close
        // and Esc via CancelButton, is recorded as an exit request.
        if (DialogResult != DialogResult.OK && !UserSelectionRequested)
            ExitApplicationRequested = true;

        base.OnFormClosing(e);
    }

    private async void BtnSendCode_Click(object? sender, EventArgs e)
    {
        if (!ValidateRegistrationProfile(showErrors: true))
            return;

        btnSendCode.Enabled = false;
        SetStatus(PrineTecAuthStrings.AuthFormSendingCode, persistent: true);

        var email = txtEmail.Text.Trim();
        var result = await _auth.SendVerificationCodeAsync(
            txtName.Text.Trim(),
            email,
            txtCompany.Text.Trim());

        _lastSendAlreadyRegistered = result.AlreadyRegistered;
        // Prefers the server's cooldown, then 60 s after a success, otherwise the service's own
        // value: a success with no server cooldown shows "next code in 60". RefreshDynamicText
        // then reloads the counter from the service, so the fallback only shapes this status text.
        _cooldownRemaining = result.CooldownSecondsRemaining > 0
            ? result.CooldownSecondsRemaining
            : result.Success ? 60 : _auth.GetCooldownSecondsRemaining();
        var statusText = result.Message;
        if (result.Success && _cooldownRemaining > 0)
        {
            statusText = $"{result.Message}{Environment.NewLine}{PrineTecAuthStrings.AuthFormNextCodeInPrefix}{_cooldownRemaining}{PrineTecAuthStrings.AuthFormSecondsSuffix}";
        }
        SetStatus(statusText, isError: !result.Success, persistent: true);
        RefreshDynamicText();
        // While either timer is running the tick handler takes over re-enabling the send button;
        // otherwise it is re-enabled at once.
        if (_auth.GetCooldownSecondsRemaining() > 0 || _auth.GetVerifyLockSecondsRemaining() > 0)
        {
            cooldownTimer.Start();
            return;
        }

        btnSendCode.Enabled = true;
    }

    private async void BtnVerify_Click(object? sender, EventArgs e)
    {
        // Non-short-circuit | ensures both the profile fields and the code are checked and marked
        // in one click.
        if (!ValidateRegistrationProfile(showErrors: true) | !ValidateCode(showErrors: true))
            return;

        // Pre-check: sign-in with an e-mail that matches no cached user is treated as misuse.
        // The local check runs ONLY when all three conditions hold:
        //  - the last SendCode did not report AlreadyRegistered (the server's flag, not the message text),
        //  - the fields were NOT prefilled from the cache,
        //  - the cache has users, but none of them has this e-mail.
        // In every other case the server decides.
        var emailTrimmed = txtEmail.Text.Trim();
        var cachedUsers = _auth.CachedUsers;
        var cachedUserForEmail = _auth.TryFindCachedUser(emailTrimmed);
        // The service receives the trimmed e-mail and, on rejection, only the e-mail field is
        // marked; e is null because there is no validation event to cancel.
        if (!_lastSendAlreadyRegistered &&
            !_profilePrefilledFromCache &&
            cachedUserForEmail is null &&
            !AuthUserValidator.TryValidatePresence(cachedUsers, emailTrimmed, out var emailMismatchMessage))
        {
            FailField(txtEmail, emailMismatchMessage, showErrors: true, e: null);
            return;
        }

        btnVerify.Enabled = false;
        SetStatus(PrineTecAuthStrings.AuthFormVerifying, persistent: true);

        var result = await _auth.VerifyAndCheckAccessAsync(
            txtName.Text.Trim(),
            emailTrimmed,
            txtCompany.Text.Trim(),
            txtCode.Text.Trim());

        // Re-enabled before checking the result so a failed attempt can be retried.
        btnVerify.Enabled = true;
        SetStatus(result.Message, isError: !result.Success, persistent: true);

        if (!result.Success || result.User is null)
            return;

        // Success closes with Retry and UserSelectionRequested set, the same signal as the profile
        // button, but with VerifiedUser filled in.
        VerifiedUser = result.User;
        UserSelectionRequested = true;
        DialogResult = DialogResult.Retry;
        Close();
    }

    private void CooldownTimer_Tick(object? sender, EventArgs e)
    {
        _cooldownRemaining = _auth.GetCooldownSecondsRemaining();
        var verifyLockSeconds = _auth.GetVerifyLockSecondsRemaining();
        // Refreshes captions first so they track the service every second even when the status
        // text is left untouched.
        RefreshDynamicText();

        if (_cooldownRemaining > 0 || verifyLockSeconds > 0)
        {
            // Updating the counters should not overwrite the lock message.
            if (_cooldownRemaining > 0)
            {
                if (!_statusLocked)
                {
                    SetStatus(
                        $"{PrineTecAuthStrings.AuthFormSendCodeCooldownPrefix}{_cooldownRemaining}{PrineTecAuthStrings.AuthFormSecondsSuffix}",
                        isError: true);
                    return;
                }

                // A locked status containing one of the lock keywords has its counter line
                // rebuilt; other locked messages are left unchanged.
                if (_statusMessage.Contains(PrineTecAuthStrings.AuthFormLockKeyword1, StringComparison.OrdinalIgnoreCase) ||
                    _statusMessage.Contains(PrineTecAuthStrings.AuthFormLockKeyword2, StringComparison.OrdinalIgnoreCase) ||
                    _statusMessage.Contains(PrineTecAuthStrings.AuthFormLockKeyword3, StringComparison.OrdinalIgnoreCase))
                {
                    // Keeps only the first line; splitting on '\n' leaves a trailing '\r' from
                    // Environment.NewLine, which Trim removes, so repeated ticks replace the
                    // counter line rather than stacking new ones.
                    var baseMessage = _statusMessage.Split('\n')[0].Trim();
                    var lockMessage =
                        $"{baseMessage}{Environment.NewLine}{PrineTecAuthStrings.AuthFormNextCodeInPrefix}{_cooldownRemaining}{PrineTecAuthStrings.AuthFormSecondsSuffix}";
                    SetStatus(lockMessage, isError: false, persistent: true);
                }
            }

            return;
        }

        cooldownTimer.Stop();

        btnSendCode.Enabled = true;
        if (_statusLocked)
        {
            // The original message is kept and the counter line is replaced by the cooldown-ended
            // notice.
            var baseMessage = _statusMessage.Split('\n')[0].Trim();
            var unlockedMessage = baseMessage + Environment.NewLine + PrineTecAuthStrings.AuthFormCooldownEnded;
            SetStatus(unlockedMessage, isError: false, persistent: true);

            return;
        }

        SetStatus(PrineTecAuthStrings.AuthFormCooldownEnded);
    }

    private void RefreshDynamicText()
    {
        if (InvokeRequired)
        {
            BeginInvoke(new Action(RefreshDynamicText));
            return;
        }

        _cooldownRemaining = _auth.GetCooldownSecondsRemaining();
        var verifyLockSeconds = _auth.GetVerifyLockSecondsRemaining();

        // With 12 seconds left the send caption becomes the retry prefix, 12 and the seconds
        // suffix; at zero or below it returns to the plain caption.
        var sendText = _cooldownRemaining <= 0
            ? PrineTecAuthStrings.AuthFormSendCode
            : $"{PrineTecAuthStrings.AuthFormSendCodeRetryIn}{_cooldownRemaining}{PrineTecAuthStrings.AuthFormSecondsSuffix}";
        var verifyText = verifyLockSeconds <= 0
            ? PrineTecAuthStrings.AuthFormVerifyCode
            : $"{PrineTecAuthStrings.AuthFormVerifyCodeRetryIn}{verifyLockSeconds}{PrineTecAuthStrings.AuthFormSecondsSuffix}";
        btnSendCode.Enabled = _cooldownRemaining <= 0;
        // Texts are only assigned when they differ, avoiding a repaint of unchanged captions on
        // every tick.
        if (!string.Equals(btnSendCode.Text, sendText, StringComparison.Ordinal))
            btnSendCode.Text = sendText;

        if (!string.Equals(btnVerify.Text, verifyText, StringComparison.Ordinal))
            btnVerify.Text = verifyText;

        // Restyled after the Enabled change above so the dimmed colour in StyleActionButton
        // matches the new state.
        StyleActionButton(btnSendCode, accent: false);
        StyleActionButton(btnVerify, accent: true);
    }

    /// <summary>
    /// Fills the form fields with the data from [AuthRegistrationPrefill] (e.g. from the local cache).
    /// Overwrites the name, e-mail and company, and clears the code and the error messages.
    /// </summary>
    public void ApplyRegistrationPrefill(AuthRegistrationPrefill prefill)
    {
        // An empty prefill leaves the fields and status untouched.
        if (prefill.IsEmpty)
            return;

        txtName.Text = prefill.Name;
        txtEmail.Text = prefill.Email;
        txtCompany.Text = prefill.Company;
        txtCode.Clear();

        _errors.SetError(txtName, string.Empty);
        _errors.SetError(txtEmail, string.Empty);
        _errors.SetError(txtCompany, string.Empty);
        _errors.SetError(txtCode, string.Empty);

        // Marks the form as prefilled only when the prefilled e-mail matches a cached user, which
        // later disables the local e-mail check in BtnVerify_Click.
        _profilePrefilledFromCache = _auth.TryFindCachedUser(prefill.Email) is not null;
        _statusMessage = PrineTecAuthStrings.AuthFormProfileLoaded;
    }

    /// <summary>
    /// Builds a two-column row: the label sizes to its text but is at least 96 scaled pixels wide
    /// so all labels line up, and the text box takes the remaining width.
    /// </summary>
    private static TableLayoutPanel CreateFieldRow(out Label label, out TextBox textBox, string labelText, string placeholderText)
    {
        var row = new TableLayoutPanel
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            ColumnCount = 2,
            Dock = DockStyle.Fill,
            Margin = UiSpacing.Scale(0, 0, 0, 10),
            RowCount = 1,
        };
        row.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        row.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        row.RowStyles.Add(new RowStyle(SizeType.AutoSize));

        label = new Label
        {
            AutoSize = true,
            Dock = DockStyle.Fill,
            Margin = UiSpacing.Scale(0, 6, 10, 6),
            MinimumSize = new Size(UiSpacing.Scale(96), 0),
            Text = labelText,
            TextAlign = ContentAlignment.MiddleLeft,
            UseCompatibleTextRendering = true,
        };

        textBox = new TextBox
        {
            Dock = DockStyle.Fill,
            Margin = UiSpacing.Scale(0, 3, 0, 3),
        };

        row.Controls.Add(label, 0, 0);
        row.Controls.Add(textBox, 1, 0);
        return row;
    }

    protected override void Dispose(bool disposing)
    {
        // Disposing components also disposes cooldownTimer, which was created inside that
        // container.
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds a seven-row layout where only the status row stretches to absorb extra height;
    /// automatic validation is disabled so focus changes never trigger field checks, Enter
    /// activates Verify and Esc activates Exit, and the button row starts with one column until
    /// OnShown rebuilds it.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();

        layoutRoot = new TableLayoutPanel();
        lblTitle = new Label();
        fieldRowName = CreateFieldRow(out lblName, out txtName, PrineTecAuthStrings.LabelFullName, PrineTecAuthStrings.PlaceholderFullName);
        fieldRowEmail = CreateFieldRow(out lblEmail, out txtEmail, PrineTecAuthStrings.LabelEmail, PrineTecAuthStrings.PlaceholderEmail);
        fieldRowCompany = CreateFieldRow(out lblCompany, out txtCompany, PrineTecAuthStrings.LabelCompany, PrineTecAuthStrings.PlaceholderCompany);
        fieldRowCode = CreateFieldRow(out lblCode, out txtCode, PrineTecAuthStrings.LabelCode, PrineTecAuthStrings.PlaceholderCode);
        pnlStatus = new Panel();
        txtStatus = new TextBox();
        buttonLayout = new TableLayoutPanel();
        btnSendCode = new Button();
        btnVerify = new Button();
        btnSelectUser = new Button();
        btnExit = new Button();
        cooldownTimer = new System.Windows.Forms.Timer(components);
        layoutRoot.SuspendLayout();
        pnlStatus.SuspendLayout();
        buttonLayout.SuspendLayout();
        SuspendLayout();

        Text = PrineTecAuthStrings.AuthFormTitle;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        ShowIcon = false;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(484, 520);
        AutoValidate = AutoValidate.Disable;
        ShowInTaskbar = false;

        layoutRoot.ColumnCount = 1;
        layoutRoot.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        layoutRoot.Controls.Add(lblTitle, 0, 0);
        layoutRoot.Controls.Add(fieldRowName, 0, 1);
        layoutRoot.Controls.Add(fieldRowEmail, 0, 2);
        layoutRoot.Controls.Add(fieldRowCompany, 0, 3);
        layoutRoot.Controls.Add(fieldRowCode, 0, 4);
        layoutRoot.Controls.Add(pnlStatus, 0, 5);
        layoutRoot.Controls.Add(buttonLayout, 0, 6);
        layoutRoot.Dock = DockStyle.Fill;
        layoutRoot.Padding = UiSpacing.Pad(20);
        layoutRoot.RowCount = 7;
        layoutRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layoutRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layoutRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layoutRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layoutRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layoutRoot.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        layoutRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));

        lblTitle.AutoSize = true;
        lblTitle.Dock = DockStyle.Fill;
        lblTitle.Margin = UiSpacing.Scale(0, 0, 0, 12);
        lblTitle.Tag = "PrineTec.Auth.h1";
        lblTitle.Text = PrineTecAuthStrings.AuthFormVerifyAccessTitle;
        lblTitle.TextAlign = ContentAlignment.MiddleLeft;
        lblTitle.UseCompatibleTextRendering = true;

        pnlStatus.BorderStyle = BorderStyle.FixedSingle;
        pnlStatus.Controls.Add(txtStatus);
        pnlStatus.Dock = DockStyle.Fill;
        pnlStatus.Margin = UiSpacing.Scale(0, 6, 0, 20);
        pnlStatus.Padding = UiSpacing.Pad(12);

        txtStatus.BorderStyle = BorderStyle.None;
        txtStatus.Dock = DockStyle.Fill;
        txtStatus.Multiline = true;
        txtStatus.ReadOnly = true;
        txtStatus.ScrollBars = ScrollBars.Vertical;
        txtStatus.TabStop = false;
        txtStatus.Tag = "PrineTec.Auth.muted";
        txtStatus.Text = PrineTecAuthStrings.AuthFormHintInitial;

        buttonLayout.AutoSize = true;
        buttonLayout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        buttonLayout.ColumnCount = 1;
        buttonLayout.Dock = DockStyle.Fill;
        buttonLayout.RowCount = 1;
        buttonLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

        btnSendCode.Text = PrineTecAuthStrings.AuthFormSendCode;
        btnSendCode.UseVisualStyleBackColor = true;
        btnSendCode.Click += BtnSendCode_Click;

        btnVerify.Text = PrineTecAuthStrings.AuthFormVerifyCode;
        btnVerify.UseVisualStyleBackColor = true;
        btnVerify.Click += BtnVerify_Click;

        btnSelectUser.Text = PrineTecAuthStrings.AuthFormLoggedInUsers;
        btnSelectUser.UseVisualStyleBackColor = true;
        btnSelectUser.Click += BtnSelectUser_Click;

        btnExit.Text = PrineTecAuthStrings.AuthFormExit;
        btnExit.UseVisualStyleBackColor = true;
        btnExit.Click += BtnExit_Click;

        cooldownTimer.Interval = 1000;
        cooldownTimer.Tick += CooldownTimer_Tick;

        Controls.Add(layoutRoot);
        AcceptButton = btnVerify;
        CancelButton = btnExit;
        layoutRoot.ResumeLayout(performLayout: false);
        layoutRoot.PerformLayout();
        pnlStatus.ResumeLayout(performLayout: false);
        buttonLayout.ResumeLayout(performLayout: false);
        ResumeLayout(performLayout: false);
    }
}
