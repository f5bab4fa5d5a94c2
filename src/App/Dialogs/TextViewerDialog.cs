/*
 * Shows a block of text in a resizable, read-only dialog with one close button. The text either
 * comes from a file read through DocumentLoader or is passed in ready to show. The shared
 * ProjectContext supplies the window icon after the controls exist and the theme when the form is
 * first shown. The close button is both AcceptButton and CancelButton, so Enter and Escape also
 * close the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using App.Localization;
using PrineTec.Auth.Utilities;

namespace App.Dialogs
{
    public class TextViewerDialog : Form
    {
        private readonly ProjectContext context;
        private System.ComponentModel.IContainer components;

        private TableLayoutPanel mainLayout;

        private TextBox contentTextBox;

        private TableLayoutPanel buttonLayout;

        private Button closeButton;

        /// <summary>
        /// The file is read while the delegating call's arguments are evaluated, so any exception
        /// from reading is thrown before any control is created.
        /// </summary>
        public TextViewerDialog(ProjectContext context, string title, string fileName)
            : this(context, title, DocumentLoader.ReadDocument(fileName), true)
        {
        }

        public TextViewerDialog(ProjectContext context, string title, string text, bool textIsLoaded)
        {
            this.context = context;
            InitializeComponent();
            this.context.AppIcon.ApplyTo(this);
            // Replaces the default title that InitializeComponent sets from StringTable.
            Text = title;
            // When textIsLoaded is false the argument is read through DocumentLoader here; the
            // three-argument constructor reads it before delegating and passes true, so text is
            // never read twice.
            contentTextBox.Text = textIsLoaded ? text : DocumentLoader.ReadDocument(text);
            // Setting Text can leave the caret or a selection at the end; collapsing it to offset
            // 0 opens the view at the top with nothing highlighted.
            contentTextBox.SelectionStart = 0;
            contentTextBox.SelectionLength = 0;
        }

        protected override void OnShown(EventArgs e)
        {
            // Theme and primary-button styling run after base.OnShown, so they apply on top of any
            // Shown handlers.
            UiSpacing.UseScaleFont(Font);
            base.OnShown(e);
            ThemeManager.Apply(this, context.Configuration.Current.Theme);
            ThemeManager.StylePrimaryButton(closeButton, ThemeManager.CurrentPalette);
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The text box sits in a row sized at 100 percent, so it takes all spare height, while the
        /// button row autosizes. Inside that row, a 100 percent empty first column pushes the close
        /// button to the right edge.
        /// </summary>
        private void InitializeComponent()
        {
            mainLayout = new TableLayoutPanel();
            contentTextBox = new TextBox();
            buttonLayout = new TableLayoutPanel();
            closeButton = new Button();
            mainLayout.SuspendLayout();
            buttonLayout.SuspendLayout();
            SuspendLayout();
            mainLayout.ColumnCount = 1;
            mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            mainLayout.Controls.Add(contentTextBox, 0, 0);
            mainLayout.Controls.Add(buttonLayout, 0, 1);
            mainLayout.Dock = DockStyle.Fill;
            mainLayout.Padding = UiSpacing.Pad(12);
            mainLayout.RowCount = 2;
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            mainLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            contentTextBox.BorderStyle = BorderStyle.FixedSingle;
            contentTextBox.Dock = DockStyle.Fill;
            contentTextBox.Margin = UiSpacing.Scale(0, 0, 0, 10);
            contentTextBox.Multiline = true;
            contentTextBox.Name = StringTable.TextViewerTextBoxName();
            contentTextBox.ReadOnly = true;
            contentTextBox.ScrollBars = ScrollBars.Vertical;
            contentTextBox.TabIndex = 0;
            contentTextBox.WordWrap = true;
            buttonLayout.AutoSize = true;
            buttonLayout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonLayout.ColumnCount = 2;
            buttonLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            buttonLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            buttonLayout.Controls.Add(closeButton, 1, 0);
            buttonLayout.Dock = DockStyle.Fill;
            buttonLayout.RowCount = 1;
            buttonLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            closeButton.Text = StringTable.CloseButtonText();
            closeButton.UseVisualStyleBackColor = true;
            closeButton.Click += CloseButton_Click;
            base.AcceptButton = closeButton;
            base.AutoScaleDimensions = new SizeF(7f, 15f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.CancelButton = closeButton;
            base.ClientSize = new Size(604, 464);
            base.Controls.Add(mainLayout);
            base.MinimumSize = new Size(480, 320);
            base.Name = StringTable.TextViewerFormName();
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            Text = StringTable.TextViewerTitle();
            mainLayout.ResumeLayout(false);
            buttonLayout.ResumeLayout(false);
            buttonLayout.PerformLayout();
            ResumeLayout(false);
        }
    }
}
