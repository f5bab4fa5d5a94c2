/*
 * Shows a dialog where a user sends feedback about the current tool. The constructor builds the
 * layout, fills in the tool name, the issue list and the default sender fields, and then picks up
 * any cooldown left over from an earlier submission. A submit click checks the cooldown, validates
 * the fields and sends the trimmed values to the API asynchronously. It then reports the result in
 * a message box, and on success it clears the description and starts a cooldown. The form holds no
 * cooldown state of its own: it reads SubmitCooldownTracker under the Feedback scope each time,
 * and a one-second timer refreshes the button countdown until it reaches zero.
 */
using System.Linq;
using PrineTec.Auth.Abstractions;
using PrineTec.Auth.Feedback;
using PrineTec.Auth.Services;
using PrineTec.Auth.Utilities;

namespace PrineTec.Auth.Forms;

/// <summary>
/// Lets a user submit feedback about an issue with the current tool.
/// </summary>
public class SubmitFeedbackForm : Form
{
    private readonly AuthApiClient _api;
    private readonly IAuthConfigurationStore _configuration;
    private readonly IAuthDialogTheme _theme;
    private readonly IAuthLogger _logger;
    /// <summary>
    /// Set only after a successful submission; OnCancelClick reads it so the caller gets OK even
    /// when the user closes with Cancel.
    /// </summary>
    private bool _feedbackSubmitted;
    /// <summary>
    /// The countdown appends the remaining seconds to this text, e.g. 42 seconds left gives "Submit
    /// (42)".
    /// </summary>
    private const string SubmitButtonDefaultText = "Submit";

    private System.ComponentModel.IContainer components;
    private TableLayoutPanel layoutRoot;
    private TableLayoutPanel rowToolName;
    private Label lblToolNameCaption;
    private Label lblToolNameValue;
    private Label lblAppreciation;
    private TableLayoutPanel rowName;
    private Label lblName;
    private TextBox txtName;
    private TableLayoutPanel rowEmail;
    private Label lblEmail;
    private TextBox txtEmail;
    private TableLayoutPanel rowCompany;
    private Label lblCompany;
    private TextBox txtCompany;
    private TableLayoutPanel rowIssue;
    private Label lblIssue;
    private ComboBox cboIssue;
    private TableLayoutPanel rowDescription;
    private Label lblDescription;
    private TextBox txtDescription;
    private TableLayoutPanel rowButtons;
    private Button btnSubmit;
    private Button btnCancel;
    private System.Windows.Forms.Timer cooldownTimer;

    public SubmitFeedbackForm(AuthApiClient api, IAuthConfigurationStore configuration, IAuthDialogTheme theme, IAuthLogger logger)
    {
        _api = api;
        _configuration = configuration;
        _theme = theme;
        _logger = logger;
        // Must run first, because PopulateFields and RestoreCooldownState use the controls and
        // timer it creates.
        InitializeComponent();
        PopulateFields();
        // If the form is reopened during a cooldown, this disables the button, shows the countdown
        // and restarts the timer.
        RestoreCooldownState();
    }

    protected override void OnShown(EventArgs e)
    {
        UiSpacing.UseScaleFont(Font);
        base.OnShown(e);
        // The combo box colours and the button themes are set after this form-wide pass, so they
        // are the last values applied.
        _theme.Apply(this);
        StyleCombo(cboIssue);
        UpdateAppreciationLabelWidth();
        _theme.Apply(btnSubmit, primary: true);
        _theme.Apply(btnCancel, primary: false);
    }

    private static void StyleCombo(ComboBox combo)
    {
        combo.BackColor = Color.White;
        combo.ForeColor = Color.FromArgb(24, 28, 36);
    }

    private void UpdateAppreciationLabelWidth()
    {
        // Caps the label width at the client width minus scaled 40, but never below scaled 200; at
        // scale 1 a width of 484 gives 444.
        var wrappingWidth = Math.Max(
            UiSpacing.Scale(200),
            ClientSize.Width - UiSpacing.Scale(40));
        // A height of 0 in MaximumSize means no height limit, so the AutoSize label wraps onto as
        // many lines as it needs.
        lblAppreciation.MaximumSize = new Size(wrappingWidth, 0);
    }

    private void PopulateFields()
    {
        var toolIdentity = _configuration.GetIdentity();
        lblToolNameValue.Text = toolIdentity.ToolName;

        cboIssue.Items.Clear();
        // Items.AddRange takes object[], hence the Cast; if the catalog is empty nothing is
        // selected, and issue validation then receives null.
        cboIssue.Items.AddRange(FeedbackIssueCatalog.Issues.Cast<object>().ToArray());
        if (cboIssue.Items.Count > 0)
        {
            cboIssue.SelectedIndex = 0;
        }

        txtName.Text = Strings.DefaultName;
        txtEmail.Text = Strings.DefaultEmail;
        txtCompany.Text = Strings.DefaultCompany;
    }

    private async void OnSubmitClick(object? sender, EventArgs e)
    {
        // While a cooldown is active the click does nothing, with no validation and no message.
        if (SubmitCooldownTracker.GetRemainingSeconds(SubmitCooldownScope.Feedback) > 0)
        {
            return;
        }

        if (!ValidateForm())
        {
            return;
        }

        var toolIdentity = _configuration.GetIdentity();

        // Disables both buttons so a second submit or a close cannot happen while the request is
        // awaited.
        SetBusy(true);
        try
        {
            var result = await _api.SubmitFeedbackAsync(
                txtName.Text.Trim(),
                txtEmail.Text.Trim(),
                txtCompany.Text.Trim(),
                cboIssue.SelectedItem?.ToString() ?? string.Empty,
                txtDescription.Text.Trim());

            if (!result.Success)
            {
                // Shows the server message when it is not blank, otherwise a fallback; the fields
                // stay as they are so the user can retry.
                MessageBox.Show(this, string.IsNullOrWhiteSpace(result.Message) ? "Unable to submit feedback." : result.Message, Strings.Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            _logger.Info($"Feedback submitted for {toolIdentity.ToolId} by {txtEmail.Text.Trim()}.");
            MessageBox.Show(this, string.IsNullOrWhiteSpace(result.Message) ? "Feedback submitted." : result.Message, Strings.Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
            _feedbackSubmitted = true;
            // Only the description is cleared, so the name, email and company carry over to the
            // next submission.
            txtDescription.Clear();

            StartCooldown();
        }
        catch (Exception ex)
        {
            _logger.Error("Feedback submission failed.", ex);
            MessageBox.Show(this, "Unable to submit feedback. Please try again.", Strings.Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        finally
        {
            // Runs after StartCooldown on success; SetBusy re-reads the tracker, so the submit
            // button stays disabled during the countdown.
            SetBusy(false);
        }
    }

    private void SetBusy(bool busy)
    {
        // Submit is enabled only when the form is not busy and no cooldown is left.
        btnSubmit.Enabled = !busy && SubmitCooldownTracker.GetRemainingSeconds(SubmitCooldownScope.Feedback) <= 0;
        btnCancel.Enabled = !busy;
        UseWaitCursor = busy;
    }

    private void RestoreCooldownState()
    {
        UpdateCooldownDisplay();
        if (SubmitCooldownTracker.GetRemainingSeconds(SubmitCooldownScope.Feedback) > 0)
        {
            cooldownTimer.Start();
        }
    }

    private void StartCooldown()
    {
        SubmitCooldownTracker.MarkSubmitted(SubmitCooldownScope.Feedback);
        // Removes the Enter-key mapping for the countdown; UpdateCooldownDisplay restores it when
        // the count reaches zero.
        AcceptButton = null;
        UpdateCooldownDisplay();
        cooldownTimer.Start();
    }

    private void UpdateCooldownDisplay()
    {
        // When called off the UI thread, this reposts itself to the UI thread and returns, since
        // it changes controls.
        if (InvokeRequired)
        {
            BeginInvoke(UpdateCooldownDisplay);
            return;
        }

        var remaining = SubmitCooldownTracker.GetRemainingSeconds(SubmitCooldownScope.Feedback);
        if (remaining > 0)
        {
            btnSubmit.Enabled = false;
            btnSubmit.Text = $"{SubmitButtonDefaultText} ({remaining})";
            return;
        }

        btnSubmit.Enabled = true;
        btnSubmit.Text = SubmitButtonDefaultText;
        AcceptButton = btnSubmit;
    }

    /// <summary>
    /// Fires every 1000 ms; on the tick that finds zero seconds, the display update has already
    /// re-enabled the button before the timer stops.
    /// </summary>
    private void OnCooldownTimerTick(object? sender, EventArgs e)
    {
        UpdateCooldownDisplay();
        if (SubmitCooldownTracker.GetRemainingSeconds(SubmitCooldownScope.Feedback) <= 0)
        {
            cooldownTimer.Stop();
        }
    }

    private void OnCancelClick(object? sender, EventArgs e)
    {
        // Reports OK if any feedback was sent while the dialog was open, otherwise Cancel.
        DialogResult = _feedbackSubmitted ? DialogResult.OK : DialogResult.Cancel;
        Close();
    }

    private bool ValidateForm()
    {
        // Collects every failure so the user sees all problems together in one message box, one
        // per line.
        var errors = new List<string>();

        if (!FeedbackFormValidator.TryValidateSenderName(txtName.Text, out var nameError))
        {
            errors.Add(nameError);
        }

        if (!FeedbackFormValidator.TryValidateSenderEmail(txtEmail.Text, out var emailError))
        {
            errors.Add(emailError);
        }

        // The company field is checked with the same rule as the sender name.
        if (!FeedbackFormValidator.TryValidateSenderName(txtCompany.Text, out var companyError))
        {
            errors.Add(companyError);
        }

        if (!FeedbackFormValidator.TryValidateIssue(cboIssue.SelectedItem?.ToString(), out var issueError))
        {
            errors.Add(issueError);
        }

        // The description is checked under its own field name, so errors mention the
        // description.
        if (!FeedbackFormValidator.TryValidateDetailedMessage(txtDescription.Text, out var descriptionError, Strings.DescriptionFieldName))
        {
            errors.Add(descriptionError);
        }

        if (errors.Count == 0)
        {
            return true;
        }

        MessageBox.Show(this, string.Join(Environment.NewLine, errors), Strings.Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return false;
    }

    protected override void Dispose(bool disposing)
    {
        // The timer was created with components, so disposing the container also disposes the
        // timer.
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds a single-column table with eight rows; only the description row is sized by percent,
    /// so it takes all extra height. Layout is suspended while the controls are set up.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        layoutRoot = new TableLayoutPanel();
        rowToolName = new TableLayoutPanel();
        lblToolNameCaption = new Label();
        lblToolNameValue = new Label();
        lblAppreciation = new Label();
        rowName = CreateInputRow(out lblName, out txtName, Strings.NameLabel);
        rowEmail = CreateInputRow(out lblEmail, out txtEmail, Strings.EmailLabel);
        rowCompany = CreateInputRow(out lblCompany, out txtCompany, Strings.CompanyLabel);
        rowIssue = CreateInputRow(out lblIssue, out cboIssue, Strings.IssueLabel);
        rowDescription = CreateMultilineRow(out lblDescription, out txtDescription, Strings.DescriptionLabel);
        rowButtons = new TableLayoutPanel();
        btnSubmit = new Button();
        btnCancel = new Button();
        cooldownTimer = new System.Windows.Forms.Timer(components);
        layoutRoot.SuspendLayout();
        rowToolName.SuspendLayout();
        rowButtons.SuspendLayout();
        SuspendLayout();

        layoutRoot.ColumnCount = 1;
        layoutRoot.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        layoutRoot.Controls.Add(rowToolName, 0, 0);
        layoutRoot.Controls.Add(lblAppreciation, 0, 1);
        layoutRoot.Controls.Add(rowName, 0, 2);
        layoutRoot.Controls.Add(rowEmail, 0, 3);
        layoutRoot.Controls.Add(rowCompany, 0, 4);
        layoutRoot.Controls.Add(rowIssue, 0, 5);
        layoutRoot.Controls.Add(rowDescription, 0, 6);
        layoutRoot.Controls.Add(rowButtons, 0, 7);
        layoutRoot.Dock = DockStyle.Fill;
        layoutRoot.Padding = UiSpacing.Pad(20);
        layoutRoot.RowCount = 8;
        layoutRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layoutRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layoutRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layoutRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layoutRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layoutRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layoutRoot.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        layoutRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));

        rowToolName.AutoSize = true;
        rowToolName.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        rowToolName.ColumnCount = 2;
        rowToolName.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        rowToolName.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        rowToolName.Controls.Add(lblToolNameCaption, 0, 0);
        rowToolName.Controls.Add(lblToolNameValue, 1, 0);
        rowToolName.Dock = DockStyle.Fill;
        rowToolName.Margin = UiSpacing.Scale(0, 0, 0, 6);
        rowToolName.RowCount = 1;
        rowToolName.RowStyles.Add(new RowStyle(SizeType.AutoSize));

        lblToolNameCaption.AutoSize = true;
        lblToolNameCaption.Margin = UiSpacing.Scale(0, 0, 6, 0);
        lblToolNameCaption.Text = Strings.ToolNameLabel;
        lblToolNameCaption.TextAlign = ContentAlignment.MiddleLeft;
        lblToolNameCaption.UseCompatibleTextRendering = true;

        lblToolNameValue.AutoSize = true;
        lblToolNameValue.TextAlign = ContentAlignment.MiddleLeft;
        lblToolNameValue.UseCompatibleTextRendering = true;

        lblAppreciation.AutoSize = true;
        lblAppreciation.Dock = DockStyle.Fill;
        lblAppreciation.Margin = UiSpacing.Scale(0, 0, 0, 12);
        lblAppreciation.Tag = Strings.AppreciationTag;
        lblAppreciation.Text = Strings.AppreciationText;
        lblAppreciation.UseCompatibleTextRendering = true;

        txtName.MaxLength = 120;
        txtEmail.MaxLength = 254;
        txtDescription.MaxLength = 8000;

        rowButtons.AutoSize = true;
        rowButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        rowButtons.ColumnCount = 2;
        rowButtons.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        rowButtons.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        rowButtons.Controls.Add(btnSubmit, 0, 0);
        rowButtons.Controls.Add(btnCancel, 1, 0);
        rowButtons.Dock = DockStyle.Fill;
        rowButtons.Margin = UiSpacing.Scale(0, 4, 0, 0);
        rowButtons.RowCount = 1;
        rowButtons.RowStyles.Add(new RowStyle(SizeType.AutoSize));

        btnSubmit.Text = SubmitButtonDefaultText;
        btnSubmit.UseVisualStyleBackColor = true;
        btnSubmit.Click += OnSubmitClick;

        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Margin = UiSpacing.Scale(10, 0, 0, 0);
        btnCancel.Text = Strings.CancelButtonText;
        btnCancel.UseVisualStyleBackColor = true;
        btnCancel.Click += OnCancelClick;

        cooldownTimer.Interval = 1000;
        cooldownTimer.Tick += OnCooldownTimerTick;

        AcceptButton = btnSubmit;
        AutoScaleDimensions = new SizeF(7f, 15f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(484, 404);
        Controls.Add(layoutRoot);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = Strings.FormName;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = Strings.Title;
        layoutRoot.ResumeLayout(false);
        layoutRoot.PerformLayout();
        rowToolName.ResumeLayout(false);
        rowToolName.PerformLayout();
        rowButtons.ResumeLayout(false);
        rowButtons.PerformLayout();
        ResumeLayout(false);
    }

    private TableLayoutPanel CreateInputRow(out Label label, out TextBox textBox, string caption)
    {
        // This overload and the next differ only in the out control type, so the compiler picks
        // one from the field passed in.
        var row = CreateLabelRow(out label, caption, false);
        textBox = new TextBox
        {
            Dock = DockStyle.Fill,
            Margin = UiSpacing.Scale(0, 3, 0, 3)
        };
        row.Controls.Add(textBox, 1, 0);
        return row;
    }

    private TableLayoutPanel CreateInputRow(out Label label, out ComboBox comboBox, string caption)
    {
        var row = CreateLabelRow(out label, caption, false);
        // DropDownList stops free text, so the issue can only be one of the catalog entries.
        comboBox = new ComboBox
        {
            Dock = DockStyle.Fill,
            DropDownStyle = ComboBoxStyle.DropDownList,
            Margin = UiSpacing.Scale(0, 3, 0, 3)
        };
        row.Controls.Add(comboBox, 1, 0);
        return row;
    }

    private TableLayoutPanel CreateMultilineRow(out Label label, out TextBox textBox, string caption)
    {
        // Passes topAligned as true so the caption sits at the top beside the tall box rather than
        // centred on it.
        var row = CreateLabelRow(out label, caption, true);
        row.Dock = DockStyle.Fill;
        row.Margin = UiSpacing.Scale(0, 0, 0, 8);
        textBox = new TextBox
        {
            Dock = DockStyle.Fill,
            Margin = UiSpacing.Scale(0, 3, 0, 3),
            MinimumSize = new Size(0, UiSpacing.Scale(88)),
            Multiline = true,
            ScrollBars = ScrollBars.Vertical
        };
        row.Controls.Add(textBox, 1, 0);
        return row;
    }

    private static TableLayoutPanel CreateLabelRow(out Label label, string caption, bool topAligned = false)
    {
        var row = new TableLayoutPanel
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            ColumnCount = 2,
            Dock = DockStyle.Fill,
            Margin = UiSpacing.Scale(0, 0, 0, 8),
            RowCount = 1
        };
        row.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        row.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        row.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        label = new Label
        {
            AutoSize = true,
            Margin = topAligned ? UiSpacing.Scale(0, 8, 10, 6) : UiSpacing.Scale(0, 6, 10, 6),
            MinimumSize = new Size(UiSpacing.Scale(130), 0),
            Text = caption,
            TextAlign = topAligned ? ContentAlignment.TopLeft : ContentAlignment.MiddleLeft,
            UseCompatibleTextRendering = true
        };
        row.Controls.Add(label, 0, 0);
        return row;
    }
}
