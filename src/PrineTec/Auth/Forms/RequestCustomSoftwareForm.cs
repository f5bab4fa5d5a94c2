/*
 * Shows a modal Windows Forms dialog that gathers a custom software request (contact details, a
 * main category and a subcategory, a description, a target platform, a timeline and file
 * attachments) and sends it through AuthApiClient. Attachments are checked and read into memory as
 * base64 payloads when they are picked; the whole form is validated again on submit. After a
 * successful submit, the request-specific fields and attachments are cleared, a per-scope cooldown
 * is recorded in SubmitCooldownTracker, and a one-second timer counts it down on the Submit
 * button. Once any request has gone through, the dialog closes with DialogResult.OK.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PrineTec.Auth.Abstractions;
using PrineTec.Auth.CustomSoftwareRequest;
using PrineTec.Auth.Feedback;
using PrineTec.Auth.Services;
using PrineTec.Auth.Utilities;
using Timer = System.Windows.Forms.Timer;

namespace PrineTec.Auth.Forms
{
    public class RequestCustomSoftwareForm : Form
    {
        private readonly AuthApiClient _api;
        private readonly IAuthConfigurationStore _configuration;
        private readonly IAuthDialogTheme _theme;
        private readonly IAuthLogger _logger;
        /// <summary>
        /// Payloads built in OnBrowseAttachmentsClick and sent as-is on submit; file names are
        /// unique ignoring case, and the list is emptied only after a successful submit.
        /// </summary>
        private readonly List<CustomSoftwareAttachmentPayload> _attachments = new();
        /// <summary>
        /// Set once a submit succeeds and never reset, so both close paths report OK from then on.
        /// </summary>
        private bool _requestSubmitted;
        private const string SubmitButtonDefaultText = "Submit";

        private System.ComponentModel.IContainer? components;
        private TableLayoutPanel layoutRoot = null!;
        private TableLayoutPanel contentLayout = null!;
        private TableLayoutPanel rowToolName = null!;
        private Label lblToolNameCaption = null!;
        private Label lblToolNameValue = null!;
        private Label lblHeader = null!;
        private TableLayoutPanel rowName = null!;
        private Label lblName = null!;
        private TextBox txtName = null!;
        private TableLayoutPanel rowEmail = null!;
        private Label lblEmail = null!;
        private TextBox txtEmail = null!;
        private TableLayoutPanel rowCompany = null!;
        private Label lblCompany = null!;
        private TextBox txtCompany = null!;
        private TableLayoutPanel rowMainCategory = null!;
        private Label lblMainCategory = null!;
        private ComboBox cboMainCategory = null!;
        private TableLayoutPanel rowSubcategory = null!;
        private Label lblSubcategory = null!;
        private ComboBox cboSubcategory = null!;
        private TableLayoutPanel rowDescription = null!;
        private Label lblDescription = null!;
        private TextBox txtDescription = null!;
        private TableLayoutPanel rowTargetPlatform = null!;
        private Label lblTargetPlatform = null!;
        private TextBox txtTargetPlatform = null!;
        private TableLayoutPanel rowTimeline = null!;
        private Label lblTimeline = null!;
        private TextBox txtTimeline = null!;
        private TableLayoutPanel rowAttachments = null!;
        private Label lblAttachments = null!;
        private TableLayoutPanel rowAttachmentActions = null!;
        private Button btnBrowseAttachments = null!;
        private Label lblAttachmentsSummary = null!;
        private TableLayoutPanel rowButtons = null!;
        private Button btnSubmit = null!;
        private Button btnCancel = null!;
        private Timer cooldownTimer = null!;

        /// <summary>
        /// The order matters: InitializeComponent must run first because every control field is
        /// null until it does, and ConfigureForm relies on the SelectedIndexChanged handler it
        /// wires to fill the subcategories.
        /// </summary>
        public RequestCustomSoftwareForm(AuthApiClient api, IAuthConfigurationStore configuration, IAuthDialogTheme theme, IAuthLogger logger)
        {
            _api = api;
            _configuration = configuration;
            _theme = theme;
            _logger = logger;
            InitializeComponent();
            ConfigureForm();
            // Picks up a cooldown that is still running when the form is built, so Submit starts
            // disabled with its countdown.
            ConfigureCooldown();
        }

        /// <summary>
        /// Theming runs at show time rather than in the constructor; the combo colors are set after
        /// _theme.Apply(this), so they override whatever the theme gave them, and each button is
        /// themed again with its primary flag.
        /// </summary>
        protected override void OnShown(System.EventArgs e)
        {
            UiSpacing.UseScaleFont(Font);
            base.OnShown(e);
            _theme.Apply(this);
            StyleCombo(cboMainCategory);
            StyleCombo(cboSubcategory);
            SyncHeaderWidth();
            _theme.Apply(btnSubmit, primary: true);
            _theme.Apply(btnCancel, primary: false);
            _theme.Apply(btnBrowseAttachments, primary: false);
        }

        private static void StyleCombo(ComboBox combo)
        {
            combo.BackColor = Color.White;
            combo.ForeColor = Color.FromArgb(24, 28, 36);
        }

        /// <summary>
        /// A height of 0 leaves the height unlimited, so the auto-sized header wraps instead of
        /// widening the dialog. Example: with a 520-wide client and UiSpacing.Scale(40) returning
        /// 40, the width cap is 480, unless UiSpacing.Scale(200) is larger.
        /// </summary>
        private void SyncHeaderWidth()
        {
            lblHeader.MaximumSize = new Size(System.Math.Max(UiSpacing.Scale(200), ClientSize.Width - UiSpacing.Scale(40)), 0);
        }

        private void ConfigureForm()
        {
            var identity = _configuration.GetIdentity();
            lblToolNameValue.Text = identity.ToolName;

            // Setting SelectedIndex to 0 raises SelectedIndexChanged, which fills the subcategory
            // list for the first main category; with an empty catalog both lists stay empty and
            // validation reports the missing selections.
            cboMainCategory.Items.Clear();
            cboMainCategory.Items.AddRange(CustomSoftwareRequestCategoryCatalog.MainCategories.Cast<object>().ToArray());
            if (cboMainCategory.Items.Count > 0)
            {
                cboMainCategory.SelectedIndex = 0;
            }

            // The contact fields always start empty; only a successful submit's reset leaves them
            // filled, so the user can send another request.
            txtName.Text = string.Empty;
            txtEmail.Text = string.Empty;
            txtCompany.Text = string.Empty;
            UpdateAttachmentsSummary();
        }

        private void OnMainCategoryChanged(object? sender, System.EventArgs e)
        {
            // Cleared before anything else so subcategories of the previous main category never
            // linger, even when no main category is selected.
            cboSubcategory.Items.Clear();
            var main = cboMainCategory.SelectedItem?.ToString();
            if (string.IsNullOrWhiteSpace(main))
            {
                return;
            }

            cboSubcategory.Items.AddRange(CustomSoftwareRequestCategoryCatalog.GetSubcategoryOptions(main).Cast<object>().ToArray());
            if (cboSubcategory.Items.Count > 0)
            {
                cboSubcategory.SelectedIndex = 0;
            }
        }

        private void OnBrowseAttachmentsClick(object? sender, System.EventArgs e)
        {
            using var openFileDialog = new OpenFileDialog
            {
                Multiselect = true,
                Title = "Select attachments"
            };

            if (openFileDialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            // Each file is handled on its own. A size failure shows a warning and skips the file;
            // a name that matches an existing attachment, ignoring case, is skipped silently even
            // when it comes from another folder; a read error is logged and reported; in all three
            // cases the loop goes on. Example: with one free slot and three files picked, the
            // first valid file fills the slot, and the next one raises the limit notice and ends
            // the loop.
            foreach (var file in openFileDialog.FileNames)
            {
                // The attachment limit is checked before each file, counting files already attached.
                // Once it is reached, the rest of the selection is dropped with a single notice.
                if (_attachments.Count >= CustomSoftwareRequestLimits.MaxAttachmentCount)
                {
                    MessageBox.Show(this, $"You can attach up to {CustomSoftwareRequestLimits.MaxAttachmentCount} files.", "Request Custom Software", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    break;
                }

                try
                {
                    var info = new FileInfo(file);
                    // The size is checked from FileInfo before the file is read, so a file that is
                    // too large is never loaded into memory.
                    if (!CustomSoftwareAttachmentValidator.TryValidateAttachmentSizeBytes(info.Length, out var sizeMessage))
                    {
                        MessageBox.Show(this, sizeMessage, "Request Custom Software", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        continue;
                    }

                    if (_attachments.Any(x => string.Equals(x.FileName, info.Name, System.StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }

                    var bytes = File.ReadAllBytes(file);
                    _attachments.Add(new CustomSoftwareAttachmentPayload
                    {
                        FileName = info.Name,
                        ContentType = CustomSoftwareAttachmentMimeTypes.GetContentTypeForFileName(info.Name),
                        ContentBase64 = System.Convert.ToBase64String(bytes)
                    });
                }
                catch (System.Exception ex)
                {
                    _logger.Error("Custom software attachment read failed for " + file + ".", ex);
                    MessageBox.Show(this, "Unable to read attachment: " + Path.GetFileName(file) + ".", "Request Custom Software", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }

            UpdateAttachmentsSummary();
        }

        private void UpdateAttachmentsSummary()
        {
            // AutoEllipsis is on only when file names are listed, so a long list is cut with an
            // ellipsis rather than spilling past the label.
            lblAttachmentsSummary.Text = _attachments.Count == 0
                ? "No attachment selected."
                : string.Join("; ", _attachments.Select(x => x.FileName));
            lblAttachmentsSummary.AutoEllipsis = _attachments.Count > 0;
        }

        /// <summary>
        /// This is async void because it is an event handler. The cooldown check also covers the
        /// Enter key and any click that arrives while the countdown runs.
        /// </summary>
        private async void OnSubmitClick(object? sender, System.EventArgs e)
        {
            if (SubmitCooldownTracker.GetRemainingSeconds(SubmitCooldownScope.CustomSoftwareRequest) > 0)
            {
                return;
            }

            if (!TryValidate())
            {
                return;
            }

            // The identity is read before the await, so the log entry after a success names the
            // tool that was current when the request was sent.
            var identity = _configuration.GetIdentity();
            SetBusyState(true);
            try
            {
                // ConfigureAwait(true) resumes on the UI thread, which every control access after
                // the await needs.
                var result = await _api.SubmitCustomSoftwareRequestAsync(
                    txtName.Text.Trim(),
                    txtEmail.Text.Trim(),
                    txtCompany.Text.Trim(),
                    cboMainCategory.SelectedItem?.ToString() ?? string.Empty,
                    cboSubcategory.SelectedItem?.ToString() ?? string.Empty,
                    txtDescription.Text.Trim(),
                    txtTargetPlatform.Text.Trim(),
                    txtTimeline.Text.Trim(),
                    _attachments).ConfigureAwait(true);

                if (!result.Success)
                {
                    MessageBox.Show(this, string.IsNullOrWhiteSpace(result.Message) ? "Custom software request submission failed." : result.Message, "Request Custom Software", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // The early return still runs the finally block, so the controls are
                    // re-enabled and the user can correct the request and try again.
                    return;
                }

                _logger.Info($"Custom software request submitted. ToolId: {identity.ToolId}, ContactEmail: {txtEmail.Text.Trim()}.");
                MessageBox.Show(this, string.IsNullOrWhiteSpace(result.Message) ? "Your request was submitted successfully." : result.Message, "Request Custom Software", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Only the request-specific fields are cleared; name, email, company and the
                // category choices stay. StartCooldown runs before the finally block, so
                // SetBusyState(false) sees the new cooldown and keeps Submit disabled.
                _requestSubmitted = true;
                txtDescription.Clear();
                txtTargetPlatform.Clear();
                txtTimeline.Clear();
                _attachments.Clear();
                UpdateAttachmentsSummary();
                StartCooldown();
            }
            catch (System.Exception ex)
            {
                _logger.Error("Custom software request submit failed.", ex);
                MessageBox.Show(this, "Custom software request submission failed. Please try again.", "Request Custom Software", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                SetBusyState(false);
            }
        }

        private void SetBusyState(bool busy)
        {
            // Submit comes back only when the dialog is not busy and no cooldown is running;
            // Cancel and Browse depend only on the busy flag.
            btnSubmit.Enabled = !busy && SubmitCooldownTracker.GetRemainingSeconds(SubmitCooldownScope.CustomSoftwareRequest) <= 0;
            btnCancel.Enabled = !busy;
            btnBrowseAttachments.Enabled = !busy;
            UseWaitCursor = busy;
        }

        private void ConfigureCooldown()
        {
            ApplySubmitCooldownUi();
            if (SubmitCooldownTracker.GetRemainingSeconds(SubmitCooldownScope.CustomSoftwareRequest) > 0)
            {
                cooldownTimer.Start();
            }
        }

        private void StartCooldown()
        {
            SubmitCooldownTracker.MarkSubmitted(SubmitCooldownScope.CustomSoftwareRequest);
            // Removing the accept button stops Enter from targeting Submit during the cooldown;
            // ApplySubmitCooldownUi restores it once the countdown ends.
            AcceptButton = null!;
            ApplySubmitCooldownUi();
            cooldownTimer.Start();
        }

        private void ApplySubmitCooldownUi()
        {
            // Calls from another thread are re-posted to the UI thread, because the button and the
            // form's AcceptButton may only be changed there.
            if (InvokeRequired)
            {
                BeginInvoke(new System.Action(ApplySubmitCooldownUi));
                return;
            }

            // Example: with 42 seconds left, the button reads "Submit (42s)" and is disabled; at
            // zero it gets its default text back, is enabled and becomes the accept button again.
            var remaining = SubmitCooldownTracker.GetRemainingSeconds(SubmitCooldownScope.CustomSoftwareRequest);
            if (remaining > 0)
            {
                btnSubmit.Enabled = false;
                btnSubmit.Text = $"Submit ({remaining}s)";
            }
            else
            {
                btnSubmit.Enabled = true;
                btnSubmit.Text = SubmitButtonDefaultText;
                AcceptButton = btnSubmit;
            }
        }

        /// <summary>
        /// Runs every 1000 ms. The UI is refreshed before the timer is stopped, so the last tick
        /// restores the default Submit text.
        /// </summary>
        private void OnCooldownTick(object? sender, System.EventArgs e)
        {
            ApplySubmitCooldownUi();
            if (SubmitCooldownTracker.GetRemainingSeconds(SubmitCooldownScope.CustomSoftwareRequest) <= 0)
            {
                cooldownTimer.Stop();
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Closing through the title bar returns OK too once a request went through.
            if (_requestSubmitted)
            {
                DialogResult = DialogResult.OK;
            }

            base.OnFormClosing(e);
        }

        private void OnCancelClick(object? sender, System.EventArgs e)
        {
            // This runs after the button's own Cancel DialogResult is applied, so OK wins here
            // whenever a request was submitted.
            DialogResult = _requestSubmitted ? DialogResult.OK : DialogResult.Cancel;
            Close();
        }

        private bool TryValidate()
        {
            // Every check runs and all failures go into a single message, so the user sees each
            // problem at once rather than one per submit.
            var errors = new List<string>();
            var mainCategory = cboMainCategory.SelectedItem?.ToString();

            if (!FeedbackFormValidator.TryValidateSenderName(txtName.Text, out var nameError)) errors.Add(nameError);
            if (!FeedbackFormValidator.TryValidateSenderEmail(txtEmail.Text, out var emailError)) errors.Add(emailError);
            // The company field is checked with the same rule as the sender name.
            if (!FeedbackFormValidator.TryValidateSenderName(txtCompany.Text, out var companyError)) errors.Add(companyError);
            if (!CustomSoftwareRequestFormValidator.TryValidateRequiredSelection(mainCategory, out var mainCategoryError)) errors.Add(mainCategoryError);
            // The subcategory check is given the main category as well as the selected
            // subcategory.
            if (!CustomSoftwareRequestFormValidator.TryValidateRequiredSelection(mainCategory, cboSubcategory.SelectedItem?.ToString(), out var subcategoryError)) errors.Add(subcategoryError);
            // The custom message quotes 8000 characters, which matches txtDescription.MaxLength
            // set in InitializeComponent.
            if (!FeedbackFormValidator.TryValidateDetailedMessage(txtDescription.Text, out var descriptionError, "Description is required. Please limit it to 8000 characters.")) errors.Add(descriptionError);
            if (!CustomSoftwareRequestFormValidator.TryValidateTargetPlatform(txtTargetPlatform.Text, out var targetPlatformError)) errors.Add(targetPlatformError);
            if (!CustomSoftwareRequestFormValidator.TryValidateTimeline(txtTimeline.Text, out var timelineError)) errors.Add(timelineError);
            // This checks the number of attachments and each one's decoded size, while each single
            // file was already checked when it was added.
            if (!CustomSoftwareAttachmentValidator.TryValidateAttachments(_attachments, out var attachmentsError)) errors.Add(attachmentsError);

            if (errors.Count == 0)
            {
                return true;
            }

            MessageBox.Show(this, string.Join(System.Environment.NewLine, errors), "Request Custom Software", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            // The components container owns cooldownTimer, which was created with it, so disposing
            // the container also disposes the timer.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. A root table holds the content in a full-height row and the buttons
        /// in an auto-sized row. The content table has eleven rows: rows 0 to 6 and 8 to 10
        /// auto-size, and row 7, the description, takes the remaining height at 100 percent, so it
        /// absorbs any extra space. The MaxLength values cap what the text boxes accept as the user
        /// types. Layout stays suspended until every control is configured, and Cancel is the
        /// form's CancelButton, so Escape goes through OnCancelClick.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            layoutRoot = new TableLayoutPanel();
            contentLayout = new TableLayoutPanel();
            rowToolName = new TableLayoutPanel();
            lblToolNameCaption = new Label();
            lblToolNameValue = new Label();
            lblHeader = new Label();
            rowName = CreateRow(out lblName, out txtName, "Name");
            rowEmail = CreateRow(out lblEmail, out txtEmail, "Email");
            rowCompany = CreateRow(out lblCompany, out txtCompany, "Company");
            rowMainCategory = CreateRow(out lblMainCategory, out cboMainCategory, "Main category");
            rowSubcategory = CreateRow(out lblSubcategory, out cboSubcategory, "Subcategory");
            rowDescription = CreateMultilineRow(out lblDescription, out txtDescription, "Description");
            rowTargetPlatform = CreateRow(out lblTargetPlatform, out txtTargetPlatform, "Target platform");
            rowTimeline = CreateRow(out lblTimeline, out txtTimeline, "Timeline");
            rowAttachments = new TableLayoutPanel();
            lblAttachments = new Label();
            rowAttachmentActions = new TableLayoutPanel();
            btnBrowseAttachments = new Button();
            lblAttachmentsSummary = new Label();
            rowButtons = new TableLayoutPanel();
            btnSubmit = new Button();
            btnCancel = new Button();
            cooldownTimer = new Timer(components);
            layoutRoot.SuspendLayout();
            contentLayout.SuspendLayout();
            rowToolName.SuspendLayout();
            rowAttachments.SuspendLayout();
            rowAttachmentActions.SuspendLayout();
            rowButtons.SuspendLayout();
            SuspendLayout();

            layoutRoot.ColumnCount = 1;
            layoutRoot.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            layoutRoot.Controls.Add(contentLayout, 0, 0);
            layoutRoot.Controls.Add(rowButtons, 0, 1);
            layoutRoot.Dock = DockStyle.Fill;
            layoutRoot.Padding = UiSpacing.Pad(20);
            layoutRoot.RowCount = 2;
            layoutRoot.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            layoutRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            contentLayout.AutoSize = false;
            contentLayout.ColumnCount = 1;
            contentLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            contentLayout.Controls.Add(rowToolName, 0, 0);
            contentLayout.Controls.Add(lblHeader, 0, 1);
            contentLayout.Controls.Add(rowName, 0, 2);
            contentLayout.Controls.Add(rowEmail, 0, 3);
            contentLayout.Controls.Add(rowCompany, 0, 4);
            contentLayout.Controls.Add(rowMainCategory, 0, 5);
            contentLayout.Controls.Add(rowSubcategory, 0, 6);
            contentLayout.Controls.Add(rowDescription, 0, 7);
            contentLayout.Controls.Add(rowTargetPlatform, 0, 8);
            contentLayout.Controls.Add(rowTimeline, 0, 9);
            contentLayout.Controls.Add(rowAttachments, 0, 10);
            contentLayout.Dock = DockStyle.Fill;
            contentLayout.RowCount = 11;
            for (var i = 0; i < 7; i++)
            {
                contentLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            contentLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            for (var i = 0; i < 3; i++)
            {
                contentLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            rowDescription.Dock = DockStyle.Fill;

            rowToolName.AutoSize = true;
            rowToolName.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            rowToolName.ColumnCount = 2;
            rowToolName.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            rowToolName.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            rowToolName.Controls.Add(lblToolNameCaption, 0, 0);
            rowToolName.Controls.Add(lblToolNameValue, 1, 0);
            rowToolName.Dock = DockStyle.Fill;
            rowToolName.Margin = UiSpacing.Scale(0, 0, 0, 6);
            rowToolName.RowCount = 1;
            rowToolName.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            lblToolNameCaption.AutoSize = true;
            lblToolNameCaption.Margin = UiSpacing.Scale(0, 0, 6, 0);
            lblToolNameCaption.Text = "Tool:";
            lblToolNameCaption.TextAlign = ContentAlignment.MiddleLeft;
            lblToolNameCaption.UseCompatibleTextRendering = true;

            lblToolNameValue.AutoSize = true;
            lblToolNameValue.TextAlign = ContentAlignment.MiddleLeft;
            lblToolNameValue.UseCompatibleTextRendering = true;

            lblHeader.AutoSize = true;
            lblHeader.Dock = DockStyle.Fill;
            lblHeader.Margin = UiSpacing.Scale(0, 0, 0, 12);
            lblHeader.Tag = "muted";
            lblHeader.Text = "Describe the custom software you need and we will get back to you.";
            lblHeader.UseCompatibleTextRendering = true;

            txtName.MaxLength = 120;
            txtEmail.MaxLength = 254;
            txtCompany.MaxLength = 120;
            cboMainCategory.SelectedIndexChanged += OnMainCategoryChanged;
            txtDescription.MaxLength = 8000;
            txtTargetPlatform.MaxLength = 200;
            txtTimeline.MaxLength = 200;

            rowAttachments.AutoSize = true;
            rowAttachments.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            rowAttachments.ColumnCount = 2;
            rowAttachments.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            rowAttachments.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            rowAttachments.Controls.Add(lblAttachments, 0, 0);
            rowAttachments.Controls.Add(rowAttachmentActions, 1, 0);
            rowAttachments.Dock = DockStyle.Fill;
            rowAttachments.Margin = UiSpacing.Scale(0, 0, 0, 10);
            rowAttachments.RowCount = 1;
            rowAttachments.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            lblAttachments.AutoSize = true;
            lblAttachments.Margin = UiSpacing.Scale(0, 6, 10, 6);
            lblAttachments.MinimumSize = new Size(UiSpacing.Scale(130), 0);
            lblAttachments.Text = "Attachments";
            lblAttachments.TextAlign = ContentAlignment.MiddleLeft;
            lblAttachments.UseCompatibleTextRendering = true;

            rowAttachmentActions.AutoSize = true;
            rowAttachmentActions.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            rowAttachmentActions.ColumnCount = 2;
            rowAttachmentActions.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            rowAttachmentActions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            rowAttachmentActions.Controls.Add(btnBrowseAttachments, 0, 0);
            rowAttachmentActions.Controls.Add(lblAttachmentsSummary, 1, 0);
            rowAttachmentActions.Dock = DockStyle.Fill;
            rowAttachmentActions.RowCount = 1;
            rowAttachmentActions.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            btnBrowseAttachments.Text = "Browse...";
            btnBrowseAttachments.UseVisualStyleBackColor = true;
            btnBrowseAttachments.Click += OnBrowseAttachmentsClick;

            lblAttachmentsSummary.AutoEllipsis = false;
            lblAttachmentsSummary.AutoSize = true;
            lblAttachmentsSummary.Dock = DockStyle.Fill;
            lblAttachmentsSummary.Margin = UiSpacing.Scale(10, 6, 0, 6);
            lblAttachmentsSummary.Tag = "muted";
            lblAttachmentsSummary.Text = "No attachment selected.";
            lblAttachmentsSummary.TextAlign = ContentAlignment.MiddleLeft;
            lblAttachmentsSummary.UseCompatibleTextRendering = true;

            rowButtons.AutoSize = true;
            rowButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            rowButtons.ColumnCount = 2;
            rowButtons.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            rowButtons.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            rowButtons.Controls.Add(btnSubmit, 0, 0);
            rowButtons.Controls.Add(btnCancel, 1, 0);
            rowButtons.Dock = DockStyle.Top;
            rowButtons.Margin = UiSpacing.Scale(0, 12, 0, 0);
            rowButtons.RowCount = 1;
            rowButtons.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            btnSubmit.Text = SubmitButtonDefaultText;
            btnSubmit.UseVisualStyleBackColor = true;
            btnSubmit.Click += OnSubmitClick;

            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Margin = UiSpacing.Scale(10, 0, 0, 0);
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += OnCancelClick;

            cooldownTimer.Interval = 1000;
            cooldownTimer.Tick += OnCooldownTick;

            AcceptButton = btnSubmit;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(520, 560);
            Controls.Add(layoutRoot);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "RequestCustomSoftwareForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Request Custom Software";
            layoutRoot.ResumeLayout(false);
            layoutRoot.PerformLayout();
            contentLayout.ResumeLayout(false);
            contentLayout.PerformLayout();
            rowToolName.ResumeLayout(false);
            rowToolName.PerformLayout();
            rowAttachments.ResumeLayout(false);
            rowAttachments.PerformLayout();
            rowAttachmentActions.ResumeLayout(false);
            rowAttachmentActions.PerformLayout();
            rowButtons.ResumeLayout(false);
            rowButtons.PerformLayout();
            ResumeLayout(false);
        }

        /// <summary>
        /// Adds a full-width text box in the second column of a labelled row built by the static
        /// overload.
        /// </summary>
        private TableLayoutPanel CreateRow(out Label label, out TextBox textBox, string text)
        {
            var row = CreateRow(out label, text);
            textBox = new TextBox
            {
                Dock = DockStyle.Fill,
                Margin = UiSpacing.Scale(0, 3, 0, 3)
            };

            row.Controls.Add(textBox, 1, 0);
            return row;
        }

        /// <summary>
        /// DropDownList limits the combo to catalog entries, so SelectedItem is the only source of
        /// the category values that are sent.
        /// </summary>
        private TableLayoutPanel CreateRow(out Label label, out ComboBox comboBox, string text)
        {
            var row = CreateRow(out label, text);
            comboBox = new ComboBox
            {
                Dock = DockStyle.Fill,
                DropDownStyle = ComboBoxStyle.DropDownList,
                Margin = UiSpacing.Scale(0, 3, 0, 3)
            };

            row.Controls.Add(comboBox, 1, 0);
            return row;
        }

        /// <summary>
        /// The row docks to fill its 100-percent layout row, and the text box has a minimum height
        /// from UiSpacing.Scale(88), so the description keeps a usable height when the dialog is
        /// small.
        /// </summary>
        private TableLayoutPanel CreateMultilineRow(out Label label, out TextBox textBox, string text)
        {
            var row = CreateRow(out label, text, topAligned: true);
            row.Dock = DockStyle.Fill;
            row.Margin = UiSpacing.Scale(0, 0, 0, 8);

            textBox = new TextBox
            {
                Dock = DockStyle.Fill,
                Margin = UiSpacing.Scale(0, 3, 0, 3),
                Multiline = true,
                ScrollBars = ScrollBars.Vertical,
                MinimumSize = new Size(0, UiSpacing.Scale(88))
            };

            row.Controls.Add(textBox, 1, 0);
            return row;
        }

        /// <summary>
        /// Shared base for every labelled row: the label sits in an auto-sized first column with a
        /// minimum width from UiSpacing.Scale(130), so fields in different rows start at the same x
        /// as long as no label is wider, and the field column takes the rest. With topAligned, the
        /// label aligns to the top with a larger top margin, so it lines up with the first line of
        /// a multiline box.
        /// </summary>
        private static TableLayoutPanel CreateRow(out Label label, string text, bool topAligned = false)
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
            row.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            row.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            label = new Label
            {
                AutoSize = true,
                Margin = topAligned ? UiSpacing.Scale(0, 8, 10, 6) : UiSpacing.Scale(0, 6, 10, 6),
                MinimumSize = new Size(UiSpacing.Scale(130), 0),
                Text = text,
                TextAlign = topAligned ? ContentAlignment.TopLeft : ContentAlignment.MiddleLeft,
                UseCompatibleTextRendering = true
            };

            row.Controls.Add(label, 0, 0);
            return row;
        }
    }
}
