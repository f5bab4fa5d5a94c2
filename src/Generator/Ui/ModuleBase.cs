using App.Dialogs;
using Configuration;
using Generation;

namespace Generator.Ui
{
    /// <summary>
    /// A module's generation: builds the module's output from its current model and writes the
    /// files below &lt;output folder&gt;/&lt;OutputSubfolderName&gt;. The last run is kept for the status bar.
    /// </summary>
    internal abstract class ModuleBase
    {
        private readonly FileLogger _logger;

        protected ModuleBase(FileLogger logger)
        {
            _logger = logger;
        }

        public abstract string ModuleName { get; }

        protected abstract string OutputSubfolderName { get; }

        public GeneratedOutput? LastResult { get; private set; }

        protected abstract GeneratedOutput GenerateOutput();

        /// <summary>
        /// A refused generation (validation errors, no templates) writes nothing. Warnings from the
        /// validation give GeneratedWithWarnings.
        /// </summary>
        public GeneratedOutput Generate(string outputFolder)
        {
            GeneratedOutput output = GenerateOutput();
            if (output.Status != CodeGenerationStatus.Failed)
            {
                GenerationLog log = new();
                WriteResult written = new GeneratedFileWriter().WriteAll(output.Files, Path.Combine(outputFolder, OutputSubfolderName), log);
                output.Messages.AddRange(log.Messages);
                output.Status = !written.Success
                    ? CodeGenerationStatus.Failed
                    : output.Validation.CountBySeverity(PrivoTro.Models.Common.ConfigValidationSeverity.Warning) > 0
                        ? CodeGenerationStatus.GeneratedWithWarnings
                        : CodeGenerationStatus.Generated;
            }

            foreach (string message in output.Messages)
            {
                _logger.Log($"{ModuleName}: {message}");
            }

            LastResult = output;
            return output;
        }
    }
}
