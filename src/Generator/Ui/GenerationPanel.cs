/*
 * Hosts the network-to-code workflow: the user picks a source network file and an output folder,
 * edits the loaded database in an embedded DatabasePanel, and triggers generation through a hidden
 * CodeGenerationPanel. Paths and the database are shared through the ProjectContext's network
 * controller, so each action first copies the text boxes or panel contents into that controller
 * before acting. Status text and the message list are rebuilt from the controller's state after
 * every load, reload, reset or generation. StatusChanged is raised after those actions so outer UI
 * can refresh, and the IGenerationCommands members reuse the same button click handlers.
 */
using System.ComponentModel;
using App.Localization;
using App.Dialogs;
using Configuration;
using App.Dbc;
using PrivoTro.Models;
using PrineTec.Auth.Utilities;



namespace Generator.Ui;

public partial class GenerationPanel : UserControl, IGenerationCommands
{
	/// <summary>
	/// Shared project state; both controller properties below read through it on every access
	/// instead of caching the controllers.
	/// </summary>
	private readonly ProjectContext projectContext;
	private readonly DatabasePanel databasePanel;
	private readonly CodeGenerationPanel codeGenerationPanel;
	private IContainer components;
	private TableLayoutPanel layoutTable;
	private Label sourceLabel;
	private TextBox sourceTextBox;
	private Button browseSourceButton;
	private Label outputLabel;
	private TextBox outputTextBox;
	private Button browseOutputButton;
	private FlowLayoutPanel actionsPanel;
	private Button generateButton;
	private Button resetButton;
	private Button reloadButton;
	private Label statusCaptionLabel;
	private Label statusLabel;
	private Panel databaseHost;
	private GroupBox messagesGroup;
	private ListBox messagesList;
	private NetworkController Network => projectContext.NetworkDatabase;
	private CodeGenerationController CodeGeneration => projectContext.CodeGeneration;

	public GenerationPanel(ProjectContext projectContext)
	{
		this.projectContext = projectContext;
		InitializeComponent();
		UiSpacing.UseScaleFont(Font);
		FontChanged += OnPanelFontChanged;
		ControlLayout.ConfigureTextButton(browseSourceButton);
		ControlLayout.ConfigureTextButton(browseOutputButton);
		ApplyLayout();
		databasePanel = new DatabasePanel
		{
			Dock = DockStyle.Fill
		};
		databaseHost.Controls.Add(databasePanel);
		// Kept invisible with zero size, so it only serves as a generation engine; its Resolve
		// delegates are evaluated at generation time and therefore see the current database,
		// folder and selection.
		codeGenerationPanel = new CodeGenerationPanel(projectContext)
		{
			Visible = false,
			Size = Size.Empty,
			ResolveDatabase = () => GetCurrentDatabase(),
			ResolveOutputFolder = () => GetOutputFolder(),
			ResolveSelectionSummary = () => GetSelectionSummary()
		};
		Controls.Add(codeGenerationPanel);
		// Handlers are attached after the initial fill by LoadFromNetwork, so that first fill is
		// done directly rather than through OnNetworkChanged.
		databasePanel.SelectionChanged += OnSelectionChanged;
		LoadFromNetwork();
		Network.StatusChanged += OnNetworkChanged;
		CodeGeneration.StatusChanged += OnCodeGenerationChanged;
	}

	public void ApplyTheme()
	{
		// The palette is read once so every control in this pass gets the same colours;
		// ApplyLayout runs last because theming may change fonts.
		ColorPalette current = ThemeManager.CurrentPalette;
		ThemeManager.Apply(this, current);
		ThemeManager.StylePrimaryButton(generateButton, current);
		ThemeManager.StylePrimaryButton(resetButton, current);
		ThemeManager.Apply(reloadButton, current);
		ThemeManager.Apply(browseSourceButton, current);
		ThemeManager.Apply(browseOutputButton, current);
		databasePanel.ApplyTheme();
		codeGenerationPanel.ApplyTheme();
		ApplyLayout();
	}

	private void ApplyLayout()
	{
		// Can also run from the FontChanged handler, so it only sets margins and padding and can
		// safely repeat.
		UiSpacing.UseScaleFont(Font);
		layoutTable.Padding = ControlLayout.TopBarPadding;
		sourceLabel.Margin = ControlLayout.CaptionLabelMargin;
		sourceTextBox.Margin = ControlLayout.FieldMargin;
		outputLabel.Margin = ControlLayout.CaptionLabelMargin;
		outputTextBox.Margin = ControlLayout.FieldMargin;
		ControlLayout.StyleBrowseButton(browseSourceButton);
		ControlLayout.StyleBrowseButton(browseOutputButton);
		ControlLayout.StyleFlowPanel(actionsPanel);
		statusCaptionLabel.Margin = ControlLayout.CaptionLabelMargin;
		statusLabel.Margin = ControlLayout.FieldMargin;
		ControlLayout.RefreshControlFont(this);
	}

	/// <summary>
	/// Fills the UI from the controller without reloading the file; null paths become empty text so
	/// the browse handlers fall back to defaults.
	/// </summary>
	public void LoadFromNetwork()
	{
		sourceTextBox.Text = Network.SourceFilePath ?? string.Empty;
		outputTextBox.Text = Network.OutputFolderPath ?? string.Empty;
		databasePanel.SetDatabase(Network.Database);
		codeGenerationPanel.ClearResult();
		codeGenerationPanel.RefreshSelection();
		UpdateNetworkStatus();
	}


	/// <summary>
	/// Runs through the button's click handling, so the same handler runs as for a mouse click.
	/// </summary>
	public void PressBrowseSource()
	{
		browseSourceButton.PerformClick();
	}


	public void PressBrowseOutput()
	{
		browseOutputButton.PerformClick();
	}


	public void PressGenerate()
	{
		generateButton.PerformClick();
	}


	public void PressReset()
	{
		resetButton.PerformClick();
	}


	public void PressReload()
	{
		reloadButton.PerformClick();
	}

	private void OnGenerateClick(object? sender, EventArgs r)
	{
		// Paths typed by hand, not only those chosen by browsing, reach the controller before
		// generation.
		ApplyPathsToNetwork();
		if (!CheckFreeVersionLimits())
		{
			// Raised even when generation is blocked, so listeners pick up the locked status text.
			RaiseStatusChanged();
			return;
		}
		codeGenerationPanel.Generate();
		UpdateGenerationStatus();
		RaiseStatusChanged();
	}

	/// <summary>
	/// Blocks generation when the free version's limits would be exceeded by
	/// the current network, and updates the status label to show that generation is locked.
	/// </summary>
	private bool CheckFreeVersionLimits()
	{
		if (!GenerationLimits.FreeVersion)
		{
			return true;
		}
		// A null database means nothing is loaded, which is not treated as over the limit here.
		NetworkDatabase? db = GetCurrentDatabase();
		if (db is null)
		{
			return true;
		}
		if (FreeVersionPolicy.ExceedsNodeLimit(DatabaseStatistics.GetNodes(db).Count, GenerationLimits.FreeVersion))
		{
			statusLabel.Text = StringTable.GenerationLockedStatus();
			statusLabel.ForeColor = Color.DarkOrange;
			MessageBox.Show(FindForm(), StringTable.NodeLimitMessage(), StringTable.NodeLimitTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return false;
		}
		int num = DatabaseStatistics.CountNeurons(db);
		if (FreeVersionPolicy.ExceedsNeuronLimit(num, GenerationLimits.FreeVersion))
		{
			statusLabel.Text = StringTable.GenerationLockedStatus();
			statusLabel.ForeColor = Color.DarkOrange;
			MessageBox.Show(FindForm(), GenerationLimits.FormatNeuronLimitMessage(num), StringTable.NeuronLimitTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
			return false;
		}
		return true;
	}

	private void OnBrowseSourceClick(object? sender, EventArgs e)
	{
		using OpenFileDialog openFileDialog = new()
		{
			Title = StringTable.OpenNetworkTitle(),
			Filter = StringTable.OpenNetworkFilter()
		};
		// Reopens the dialog at the previously chosen file; with no text the default source folder
		// is used, or Documents when that default is null.
		if (!string.IsNullOrWhiteSpace(sourceTextBox.Text))
		{
			openFileDialog.InitialDirectory = Path.GetDirectoryName(sourceTextBox.Text);
			openFileDialog.FileName = Path.GetFileName(sourceTextBox.Text);
		}
		else
		{
			openFileDialog.InitialDirectory = PathDefaults.GetDefaultSourceFolder() ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
		}
		if (openFileDialog.ShowDialog(FindForm()) != DialogResult.OK)
		{
			return;
		}
		Network.SourceFilePath = openFileDialog.FileName;
		sourceTextBox.Text = openFileDialog.FileName;
		SaveConfiguration();
	}

	private void OnBrowseOutputClick(object? sender, EventArgs r)
	{
		using FolderBrowserDialog folderBrowserDialog = new()
		{
			Description = StringTable.SelectOutputFolderDescription()
		};
		// A typed folder is used only if it exists; otherwise the default output folder is offered
		// only when IsProtectedBundleActive is false.
		if (!string.IsNullOrWhiteSpace(outputTextBox.Text) && Directory.Exists(outputTextBox.Text))
		{
			folderBrowserDialog.SelectedPath = outputTextBox.Text;
		}
		else if (!BundleLocator.IsProtectedBundleActive)
		{
			string path = PathDefaults.GetDefaultOutputFolder();
			if (!string.IsNullOrWhiteSpace(path))
			{
				folderBrowserDialog.SelectedPath = path;
			}
		}
		if (folderBrowserDialog.ShowDialog(FindForm()) != DialogResult.OK)
		{
			return;
		}
		// Controller and text box are updated together and then persisted, since StorePaths reads
		// the controller rather than the text box.
		Network.OutputFolderPath = folderBrowserDialog.SelectedPath;
		outputTextBox.Text = folderBrowserDialog.SelectedPath;
		SaveConfiguration();
	}

	private void OnReloadClick(object? sender, EventArgs e)
	{
		// The loaded file comes from the text box, so an edited path is reloaded even if Browse
		// was never used.
		ApplyPathsToNetwork();
		Network.Load();
		databasePanel.SetDatabase(Network.Database);
		codeGenerationPanel.RefreshSelection();
		UpdateNetworkStatus();
		RaiseStatusChanged();
		// Optional generation step after a reload; its result replaces the network status just
		// shown.
		if (CodeGeneration.Options.AutoGenerateOnLoad)
		{
			codeGenerationPanel.AutoGenerate();
			UpdateGenerationStatus();
		}
	}

	private void OnResetClick(object? sender, EventArgs e)
	{
		// Configuration is saved after both resets, so StorePaths writes whatever paths the
		// controller holds then, with null stored as empty.
		Network.Reset();
		CodeGeneration.Reset();
		sourceTextBox.Clear();
		outputTextBox.Clear();
		SaveConfiguration();
		databasePanel.SetDatabase(null);
		codeGenerationPanel.ClearResult();
		UpdateNetworkStatus();
		RaiseStatusChanged();
	}

	private void RefreshFromNetwork()
	{
		databasePanel.SetDatabase(Network.Database);
		codeGenerationPanel.RefreshSelection();
		UpdateNetworkStatus();
		RaiseStatusChanged();
	}

	private void UpdateGenerationStatus()
	{
		CodeGenerationResult lastResult = CodeGeneration.LastResult;
		// No result yet (for example right after a reset) falls back to the network load status.
		if (lastResult == null)
		{
			UpdateNetworkStatus();
			return;
		}
		// In the free version a failed run shows the locked status instead of the error count.
		if (GenerationLimits.FreeVersion && lastResult.Status == CodeGenerationStatus.Failed)
		{
			statusLabel.Text = StringTable.GenerationLockedStatus();
			statusLabel.ForeColor = Color.DarkOrange;
			return;
		}
		statusLabel.Text = FormatResult(lastResult);
		statusLabel.ForeColor = lastResult.Status switch
		{
			CodeGenerationStatus.Failed => Color.DarkRed,
			CodeGenerationStatus.GeneratedWithWarnings => Color.DarkOrange,
			CodeGenerationStatus.Generated => Color.DarkGreen,
			CodeGenerationStatus.Exported => Color.DarkGreen,
			_ => ThemeManager.CurrentPalette.PrimaryText,
		};
	}

	private static string FormatResult(CodeGenerationResult result)
	{
		// Example: GeneratedWithWarnings with 2 warnings and 5 files gives prefix, "2", middle
		// text, "5", files suffix; Failed shows only the error count.
		int count = result.Files.Count;
		return result.Status switch
		{
			CodeGenerationStatus.Failed => $"{StringTable.GenerationFailedPrefix()}{result.ErrorCount}{StringTable.GenerationFailedSuffix()}",
			CodeGenerationStatus.GeneratedWithWarnings => $"{StringTable.GeneratedWithWarningsPrefix()}{result.WarningCount}{StringTable.GeneratedWithWarningsMiddle()}{count}{StringTable.GeneratedFilesSuffix()}",
			CodeGenerationStatus.Generated or CodeGenerationStatus.Exported => $"{StringTable.GeneratedPrefix()}{count}{StringTable.GeneratedFilesSuffix()}",
			_ => result.Status.ToStatusText(),
		};
	}

	private void UpdateNetworkStatus()
	{
		statusLabel.Text = Network.Status.ToStatusText();
		// Loaded and any unlisted status both use the palette's normal text colour; only Failed
		// and Validated are coloured.
		statusLabel.ForeColor = Network.Status switch
		{
			NetworkLoadStatus.Failed => Color.DarkRed,
			NetworkLoadStatus.Validated => Color.DarkGreen,
			NetworkLoadStatus.Loaded => ThemeManager.CurrentPalette.PrimaryText,
			_ => ThemeManager.CurrentPalette.PrimaryText,
		};
		// The list is fully rebuilt from the controller each time; BeginUpdate/EndUpdate suppress
		// redraws while items are added.
		messagesList.BeginUpdate();
		messagesList.Items.Clear();
		foreach (ConversionMessage message in Network.Messages)
		{
			messagesList.Items.Add(message.ToString());
		}
		messagesList.EndUpdate();
	}

	private NetworkDatabase? GetCurrentDatabase()
	{
		// Pushes the panel's edited contents into the controller first, so generation and limit
		// checks work on what the user sees.
		Network.UpdateDatabase(databasePanel.ReadDatabase());
		return databasePanel.GetDatabase();
	}

	private void ApplyPathsToNetwork()
	{
		// Trimmed so stray spaces around a pasted path are not passed to the controller.
		Network.SourceFilePath = sourceTextBox.Text.Trim();
		Network.OutputFolderPath = outputTextBox.Text.Trim();
	}

	public void SaveConfiguration()
	{
		// StorePaths is passed as the update callback and writes the controller's current paths
		// into the config.
		projectContext.Configuration.Update(StorePaths);
	}

	public event EventHandler? StatusChanged;

	private void RaiseStatusChanged()
	{
		StatusChanged?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// Explicit interface members route external commands through the Press methods and therefore
	/// through the buttons' click handlers.
	/// </summary>
	void IGenerationCommands.RunCodeGeneration()
	{
		PressGenerate();
	}

	void IGenerationCommands.OpenFile()
	{
		PressBrowseSource();
	}

	void IGenerationCommands.NewConfiguration()
	{
		PressReset();
	}

	protected override void Dispose(bool disposing)
	{
		// components holds designer-created resources; it is disposed only on an explicit Dispose,
		// not during finalization.
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void OnPanelFontChanged(object? sender, EventArgs e)
	{
		ApplyLayout();
	}

	private SelectionSummary GetSelectionSummary()
	{
		return databasePanel.GetSelectionSummary();
	}

	private void OnSelectionChanged(object? sender, EventArgs e)
	{
		codeGenerationPanel.RefreshSelection();
	}

	/// <summary>
	/// Any controller status change redisplays the database and status and raises StatusChanged for
	/// listeners.
	/// </summary>
	private void OnNetworkChanged(object? sender, EventArgs e)
	{
		RefreshFromNetwork();
	}

	/// <summary>
	/// Only forwarded; the status label is not updated here.
	/// </summary>
	private void OnCodeGenerationChanged(object? sender, EventArgs e)
	{
		RaiseStatusChanged();
	}

	private void StorePaths(AppConfig config)
	{
		config.LastFile = Network.SourceFilePath ?? string.Empty;
		config.LastOutputFolder = Network.OutputFolderPath ?? string.Empty;
	}
}
