using System.Collections;
using App.Dbc;
using App.Dialogs;
using Configuration;
using PrineTec.Auth.Utilities;
using PrivoTro.Models;

namespace Generator.Ui
{
    /// <summary>
    /// The base of the module pages: hosts the page's layout, loads and saves its controls, and
    /// runs the module's generation for the File menu. The free version limits the page's main list
    /// (<see cref="FreeVersionLimitedList"/>); a longer list is cut before generation.
    /// </summary>
    public abstract class ConfigPanelBase : UserControl, IGenerationCommands
    {
        private readonly ProjectContext _context;
        private readonly ModuleBase? _module;
        private readonly Panel _content = new() { Dock = DockStyle.Fill };

        internal ConfigPanelBase(ProjectContext context, ModuleBase? module)
        {
            _context = context;
            _module = module;
        }

        public event EventHandler? StatusChanged;

        public virtual string ModuleName => _module?.ModuleName ?? string.Empty;

        internal GeneratedOutput? LastResult => _module?.LastResult;

        /// <summary>True while the controls are being filled from the model.</summary>
        protected bool Binding { get; private set; }

        protected virtual IList? FreeVersionLimitedList => null;

        protected virtual string FreeVersionElementNoun => string.Empty;

        public void AddStatusChanged(EventHandler handler) => StatusChanged += handler;

        public void RemoveStatusChanged(EventHandler handler) => StatusChanged -= handler;

        /// <summary>Builds the page; the pages call it once their own fields are set.</summary>
        protected void BuildUi()
        {
            SuspendLayout();
            BuildLayout(_content);
            Controls.Add(_content);
            ResumeLayout(true);
        }

        public void LoadFromNetwork() => RunWhileBinding(LoadControlsFromNetwork);

        public void ApplyTheme()
        {
            ThemeManager.Apply(this, ThemeManager.CurrentPalette);
            RefreshTheme();
        }

        public virtual void OpenFile()
        {
        }

        public void NewConfiguration()
        {
            ResetConfig();
            LoadFromNetwork();
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SaveConfiguration()
        {
            SaveControlsToNetwork();
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes the module's files below the output folder of the settings (or the default output
        /// folder). Over the free version's limits the model is cut first and the limit message
        /// leads the result's messages.
        /// </summary>
        public void RunCodeGeneration()
        {
            if (_module is null)
            {
                return;
            }

            SaveControlsToNetwork();
            string? limitMessage = GetFreeVersionLimitMessage();
            if (limitMessage is not null)
            {
                TrimToFreeVersionLimits();
                LoadFromNetwork();
            }

            string outputFolder = _context.Configuration.Current.LastOutputFolder;
            GeneratedOutput result = _module.Generate(string.IsNullOrWhiteSpace(outputFolder) ? PathDefaults.GetDefaultOutputFolder() : outputFolder);
            if (limitMessage is not null)
            {
                result.Messages.Insert(0, limitMessage);
            }

            StatusChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Runs an action with <see cref="Binding"/> set, so control events don't write back.</summary>
        protected void RunWhileBinding(Action action)
        {
            Binding = true;
            try
            {
                action();
            }
            finally
            {
                Binding = false;
            }
        }

        protected virtual void BuildLayout(Panel content)
        {
        }

        protected virtual void LoadControlsFromNetwork()
        {
        }

        protected virtual void SaveControlsToNetwork()
        {
        }

        protected virtual void ResetConfig()
        {
        }

        protected virtual void RefreshTheme()
        {
        }

        /// <summary>Adds a labeled settings row, anchoring NumericUpDowns and docking other controls fill.</summary>
        protected static void AddSetting(TableLayoutPanel settings, string label, Control control)
        {
            // Each call adds one row and bumps RowCount, so settings appear in the order the calls are
            // made.
            var row = settings.RowCount++;
            settings.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            settings.Controls.Add(new Label
            {
                Text = label, AutoSize = true, AutoEllipsis = false, Padding = UiSpacing.Scale(0, 6, 12, 0)
            }, 0, row);
            // NumericUpDowns are anchored to keep their natural width, while the other controls fill
            // the wide second column.
            if (control is NumericUpDown numericUpDown)
            {
                numericUpDown.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                numericUpDown.Margin = UiSpacing.Scale(0, 3, 0, 3);
            }
            else
            {
                control.Dock = DockStyle.Fill;
                control.Margin = UiSpacing.Scale(0, 3, 0, 3);
            }

            settings.Controls.Add(control, 1, row);
        }

        /// <summary>
        /// The name for a new list entry: the prefix and the first number from count + 1 that no
        /// entry uses, ignoring case, so adding after a removal never repeats a name. With entries
        /// A and Prefix2, removing A and adding gives Prefix3.
        /// </summary>
        protected static string NewEntryName<T>(string prefix, IList<T> entries, Func<T, string> nameOf)
        {
            int number = entries.Count + 1;
            while (entries.Any(entry => string.Equals(nameOf(entry), prefix + number, StringComparison.OrdinalIgnoreCase)))
                number++;
            return prefix + number;
        }

        /// <summary>Null while the limited list is within the free version's limit.</summary>
        protected virtual string? GetFreeVersionLimitMessage()
        {
            IList? list = FreeVersionLimitedList;
            return GenerationLimits.FreeVersion && list is not null && list.Count > GenerationLimits.FreeVersionMaxElements
                ? $"The free version generates at most {GenerationLimits.FreeVersionMaxElements} {FreeVersionElementNoun}; the rest were removed."
                : null;
        }

        /// <summary>Removes the entries past the limit from the end of the limited list.</summary>
        protected virtual void TrimToFreeVersionLimits()
        {
            IList? list = FreeVersionLimitedList;
            while (list is not null && list.Count > GenerationLimits.FreeVersionMaxElements)
            {
                list.RemoveAt(list.Count - 1);
            }
        }
    }
}
