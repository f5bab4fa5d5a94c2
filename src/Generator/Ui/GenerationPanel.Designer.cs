using System.ComponentModel;
using App.Dialogs;

namespace Generator.Ui;

public partial class GenerationPanel
{
	public void AddStatusChanged(EventHandler handler) => StatusChanged += handler;

	public void RemoveStatusChanged(EventHandler handler) => StatusChanged -= handler;

	/// <summary>The output folder as typed or browsed; a blank folder is reported by the generation.</summary>
	private string GetOutputFolder() => outputTextBox.Text.Trim();

	private void InitializeComponent()
	{
		components = new Container();
		layoutTable = new TableLayoutPanel();
		sourceLabel = new Label();
		sourceTextBox = new TextBox();
		browseSourceButton = new Button();
		outputLabel = new Label();
		outputTextBox = new TextBox();
		browseOutputButton = new Button();
		actionsPanel = new FlowLayoutPanel();
		generateButton = new Button();
		resetButton = new Button();
		reloadButton = new Button();
		statusCaptionLabel = new Label();
		statusLabel = new Label();
		databaseHost = new Panel();
		messagesGroup = new GroupBox();
		messagesList = new ListBox();
		layoutTable.SuspendLayout();
		actionsPanel.SuspendLayout();
		messagesGroup.SuspendLayout();
		SuspendLayout();

		layoutTable.Dock = DockStyle.Fill;
		layoutTable.ColumnCount = 3;
		layoutTable.RowCount = 6;
		layoutTable.ColumnStyles.Add(TableStyleFactory.ColumnAutoSize());
		layoutTable.ColumnStyles.Add(TableStyleFactory.ColumnPercent());
		layoutTable.ColumnStyles.Add(TableStyleFactory.ColumnAutoSize());
		for (int row = 0; row < 4; row++)
		{
			layoutTable.RowStyles.Add(TableStyleFactory.RowAutoSize());
		}

		layoutTable.RowStyles.Add(TableStyleFactory.RowPercent(60));
		layoutTable.RowStyles.Add(TableStyleFactory.RowPercent(40));

		sourceLabel.AutoSize = true;
		sourceLabel.Anchor = AnchorStyles.Left;
		sourceLabel.Text = "Network database:";
		sourceTextBox.Dock = DockStyle.Fill;
		browseSourceButton.Click += OnBrowseSourceClick;
		outputLabel.AutoSize = true;
		outputLabel.Anchor = AnchorStyles.Left;
		outputLabel.Text = "Output folder:";
		outputTextBox.Dock = DockStyle.Fill;
		browseOutputButton.Click += OnBrowseOutputClick;

		generateButton.Text = "Generate";
		generateButton.Click += OnGenerateClick;
		resetButton.Text = "Reset";
		resetButton.Click += OnResetClick;
		reloadButton.Text = "Reload";
		reloadButton.Click += OnReloadClick;
		actionsPanel.Controls.AddRange([generateButton, resetButton, reloadButton]);

		statusCaptionLabel.AutoSize = true;
		statusCaptionLabel.Text = "Status:";
		statusLabel.AutoSize = true;

		databaseHost.Dock = DockStyle.Fill;
		messagesList.Dock = DockStyle.Fill;
		messagesList.IntegralHeight = false;
		messagesList.HorizontalScrollbar = true;
		messagesGroup.Dock = DockStyle.Fill;
		messagesGroup.Text = "Messages";
		messagesGroup.Controls.Add(messagesList);

		layoutTable.Controls.Add(sourceLabel, 0, 0);
		layoutTable.Controls.Add(sourceTextBox, 1, 0);
		layoutTable.Controls.Add(browseSourceButton, 2, 0);
		layoutTable.Controls.Add(outputLabel, 0, 1);
		layoutTable.Controls.Add(outputTextBox, 1, 1);
		layoutTable.Controls.Add(browseOutputButton, 2, 1);
		layoutTable.Controls.Add(actionsPanel, 0, 2);
		layoutTable.SetColumnSpan(actionsPanel, 3);
		layoutTable.Controls.Add(statusCaptionLabel, 0, 3);
		layoutTable.Controls.Add(statusLabel, 1, 3);
		layoutTable.SetColumnSpan(statusLabel, 2);
		layoutTable.Controls.Add(databaseHost, 0, 4);
		layoutTable.SetColumnSpan(databaseHost, 3);
		layoutTable.Controls.Add(messagesGroup, 0, 5);
		layoutTable.SetColumnSpan(messagesGroup, 3);

		Controls.Add(layoutTable);
		Name = nameof(GenerationPanel);
		messagesGroup.ResumeLayout(false);
		actionsPanel.ResumeLayout(false);
		actionsPanel.PerformLayout();
		layoutTable.ResumeLayout(false);
		layoutTable.PerformLayout();
		ResumeLayout(false);
	}
}
