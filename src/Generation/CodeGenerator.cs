/*
 * Generate runs a fixed sequence and returns false at the first failed step: find an interpreter,
 * reject an empty database, validate it, save it as a fixture, build the request with
 * DatabaseFilters, run the entry script, and log its output. Most failures go to the log instead
 * of being thrown. Cancellation, and exceptions from ProcessRunner.Execute such as a process that
 * fails to start, propagate to the caller.
 */
using App.Dbc;
using App.Localization;
using Configuration;
using PrivoTro.Models;

namespace Generation
{
    /// <summary>
    /// Code-gen backend that stages a normalised DBC fixture and delegates to an
    /// external Python entry script via <see cref="ProcessRunner"/>.
    /// </summary>
    internal sealed class CodeGenerator : ICodeGenerator
    {
        private readonly IDatabaseExporter fixtureWriter;
        private readonly ProcessRunner processRunner;
        private readonly PythonLocator pythonLocator;
        private readonly IConversionReporter conversionReporter;

        public CodeGenerator(
            IDatabaseExporter fixtureWriter,
            ProcessRunner processRunner,
            PythonLocator pythonLocator,
            IConversionReporter conversionReporter)
        {
            this.fixtureWriter = fixtureWriter;
            this.processRunner = processRunner;
            this.pythonLocator = pythonLocator;
            this.conversionReporter = conversionReporter;
        }

        /// <summary>
        /// TemplateResolver selects this backend when a template's BackendKind equals this value,
        /// ignoring case.
        /// </summary>
        public string BackendKind => StringTable.PythonCommand();

        public bool IsSupported(GenerationRequest template) =>
            template.BackendKind.Equals(BackendKind, StringComparison.OrdinalIgnoreCase);

        public bool Generate(
            ConversionJob job,
            CodeGenerationOptions options,
            GenerationRequest template,
            string templateDirectory,
            IGenerationLog log,
            CancellationToken cancellationToken = default)
        {
            // Cancellation is checked only here; once the steps below start, the token has no
            // effect.
            cancellationToken.ThrowIfCancellationRequested();

            string? pythonExecutablePath = this.pythonLocator.LocatePython();
            if (pythonExecutablePath is null)
            {
                log.Error(
                    "Python executable was not found. Bundle python.exe under runtimes/win-x64/python/python.exe, " +
                    "or install a compatible python.exe on PATH.");
                return false;
            }

            if (job.Database.Messages.Count == 0)
            {
                // In demo mode an empty database counts as success: the info line is logged and
                // true is returned without validating or running the script.
                if (options.Mode == CodeGenerationMode.Demo)
                {
                    log.Info($"{job.Category}: no DBC messages imported - generating demo placeholder files for category '{job.Category.ToLowerInvariant()}' node '{job.EcuNodeName}'.");
                    return true;
                }

                log.Error($"{job.Category}: no DBC messages imported - skipping DBC-aware backend for category '{job.Category.ToLowerInvariant()}' node '{job.EcuNodeName}'.");
                return false;
            }

            ConversionReport report = this.conversionReporter.CreateReport(job.Database);
            if (report.HasErrors)
            {
                // At most the first five error findings are logged one by one; the summary line
                // after them gives the full ErrorCount.
                foreach (ConversionMessage message in report.Findings.Where(static message => message.Level == ConversionMessageLevel.Error).Take(5))
                {
                    log.Error($"{job.Category}: {message.Text}");
                }

                log.Error($"Generation stopped for DBC category '{job.Category}' because the selected DBC '{job.DatabaseName}' still has {report.ErrorCount} validation error(s).");
                return false;
            }

            // Both files sit in a per-category folder under the work directory, e.g.
            // WorkDirectory/<category>/fixtures/normalized_database.json. Categories that share a
            // work directory therefore do not overwrite each other.
            string fixturePath = Path.Combine(job.WorkDirectory, job.Category, "fixtures", "normalized_database.json");
            string requestPath = Path.Combine(job.WorkDirectory, job.Category, StringTable.RequestFileName());
            try
            {
                this.fixtureWriter.SaveToFile(job.Database, fixturePath);
            }
            catch (Exception ex)
            {
                log.Error($"Fixture staging failed for DBC category '{job.Category}': {ex.Message}");
                return false;
            }

            // Catches an exporter that returns without error but writes nothing, which would
            // otherwise leave the script running against a missing fixture.
            if (!File.Exists(fixturePath))
            {
                log.Error($"Fixture file was not created for DBC category '{job.Category}'.");
                return false;
            }

            ToolParameters pythonRequest = DatabaseFilters.Build(
                options,
                fixturePath,
                job.OutputDirectory,
                job.DatabaseName,
                job.DbcLabel,
                job.EcuNodeName);

            // The script is resolved under templateDirectory, while the request JSON is written
            // under the work directory's category folder.
            ProcessResult pythonResult = this.processRunner.Execute(
                pythonExecutablePath,
                templateDirectory,
                template.EntryScript,
                requestPath,
                pythonRequest);

            foreach (string outputLine in pythonResult.OutputLines)
            {
                // Any line that mentions "warning", in any case, becomes a warning, including
                // lines from stderr. All other lines, error text included, are logged as info
                // until the summary below.
                if (outputLine.Contains("warning", StringComparison.OrdinalIgnoreCase))
                {
                    log.Warning(outputLine);
                }
                else
                {
                    log.Info(outputLine);
                }
            }

            if (!pythonResult.Success)
            {
                // On a non-zero exit code the whole output is condensed into one error entry.
                // inputFileCount is 1 because a single fixture is passed.
                log.Error(ErrorSummarizer.SummarizeErrors(pythonResult.OutputLines, inputFileCount: 1));
                return false;
            }

            return true;
        }
    }
}
