/*
 * Runs one full generation pass. It checks the output root, asks the planner for a plan, writes a
 * validation report and locates the template. It then resets a work folder and, for each ECU
 * target, creates conversion jobs, runs the generator on each job and collects the files it
 * produced. Headers are injected into the collected files, the work folder is removed and the
 * result goes to the report builder. Every failure returns a failed result carrying the log
 * messages, and cancellation is logged as info rather than as an error.
 */
using System.Diagnostics;
using App.Dialogs;
using App.Localization;
using Configuration;
using PrivoTro.Models;

namespace Generation;

internal sealed class CodeGenerationPipeline(
    IGenerationPlanner planner,
    IConversionReporter reporter,
    DbcFileProducer producer,
    TemplateRegistry templates,
    TemplateResolver resolver,
    IGeneratedFileReader fileReader,
    IFileHeaderInjector headerInjector) : ICodeGenerationPipeline
{
    public CodeGenerationResult Generate(
        NetworkContext context,
        IGenerationLog log,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(context, StringTable.dst());
        ArgumentNullException.ThrowIfNull(log, StringTable.hom());

        // A blank output root fails before any planning, with zero warning and error counts.
        if (string.IsNullOrWhiteSpace(context.OutputRoot))
        {
            log.Info(StringTable.hpi());
            return CodeGenerationResult.Failed(log.Messages, StringTable.hpj(), 0, 0);
        }

        GenerationPlan? plan = planner.CreatePlan(context.Database, context.Options, log);
        // A null plan means the planner has already logged why.
        if (plan is null)
        {
            return CodeGenerationResult.Failed(log.Messages, StringTable.hpj(), 0, 0);
        }

        ConversionReport report = reporter.CreateDetailedReport(plan.FilteredDatabase);
        // A false result means the validation policy rejected the report. The failure carries the
        // log's warning count and the report's error count.
        if (!reporter.WriteReport(report, context.ValidationPolicy, log))
        {
            return CodeGenerationResult.Failed(log.Messages, StringTable.hpj(), log.WarningCount, report.ErrorCount);
        }

        GenerationRequest request = templates.CreateRequest(context.Options.Template);
        string? templatePath = templates.FindTemplateFolder(context.Options.Template);

        // A missing template folder fails with zero counts even if warnings were logged earlier.
        if (templatePath is null)
        {
            log.Info(StringTable.hpk());
            return CodeGenerationResult.Failed(log.Messages, StringTable.hpj(), 0, 0);
        }

        ICodeGenerator generator = resolver.Resolve(request);

        // Only the file system work and generation sit inside this try; exceptions from the
        // earlier steps reach the caller.
        try
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            string outputDirectory = Path.Combine(context.OutputRoot.Trim(), context.Options.OutputSubfolder.Trim());
            Directory.CreateDirectory(outputDirectory);

            string workDirectory = Path.Combine(outputDirectory, StringTable.fpa());

            // The work folder is wiped first so leftovers from an earlier run cannot mix into this
            // run's jobs.
            if (Directory.Exists(workDirectory))
            {
                Directory.Delete(workDirectory, recursive: true);
            }

            Directory.CreateDirectory(workDirectory);
            List<GeneratedCodeFile> generatedFiles = [];

            // FullNetwork plans hold one null target, so the loop runs once, writes to the output
            // folder itself and logs no ECU name.
            foreach (string? ecuName in plan.EcuTargets)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (!string.IsNullOrWhiteSpace(ecuName))
                {
                    log.Info(StringTable.hpl() + ecuName + StringTable.dsh());
                }

                // ECU subfolders are used only when the plan asks for them and the target has a
                // name; otherwise every target shares the output folder.
                string ecuOutputDirectory = plan.UseEcuSubfolders && !string.IsNullOrWhiteSpace(ecuName)
                    ? Path.Combine(outputDirectory, EnvironmentReader.ToFolderName(ecuName, StringTable.edc()))
                    : outputDirectory;

                string ecuWorkDirectory = plan.UseEcuSubfolders && !string.IsNullOrWhiteSpace(ecuName)
                    ? Path.Combine(workDirectory, EnvironmentReader.ToFolderName(ecuName, StringTable.edc()))
                    : workDirectory;

                List<ConversionJob> jobs = producer.CreateOutputs(plan, context.Options, ecuWorkDirectory, ecuOutputDirectory, ecuName).ToList();

                // In a per-ECU mode, no jobs means the ECU has no matching messages. This aborts
                // the whole run, and later ECUs are not processed.
                if (jobs.Count == 0 && plan.Mode != CodeGenerationMode.FullNetwork)
                {
                    string modeText = plan.Mode switch
                    {
                        CodeGenerationMode.RxOnly => StringTable.hpm(),
                        CodeGenerationMode.TxOnly => StringTable.hpn(),
                        _ => StringTable.hpo(),
                    };

                    log.Error(StringTable.gfu() + modeText + StringTable.hpp() + ecuName + StringTable.hpq());
                    return CodeGenerationResult.Failed(log.Messages, outputDirectory, log.WarningCount, log.ErrorCount);
                }

                foreach (ConversionJob job in jobs)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // The first failing job stops the run. Files collected so far are dropped and
                    // the work folder stays on disk.
                    if (!generator.Generate(job, context.Options, request, templatePath, log, cancellationToken))
                    {
                        return CodeGenerationResult.Failed(log.Messages, outputDirectory, log.WarningCount, log.ErrorCount);
                    }

                    // The reader is given both the job's own folder and the run's output folder.
                    generatedFiles.AddRange(fileReader.ReadFiles(job.OutputDirectory, outputDirectory));
                }
            }

            IReadOnlyList<GeneratedCodeFile> files = headerInjector.InjectHeaders(generatedFiles);
            // The work folder is removed only on the success path.
            TryDeleteDirectory(workDirectory);

            stopwatch.Stop();

            return ReportBuilder.BuildReport(
                CodeGenerationResult.Completed(files, log.Messages, outputDirectory, log.WarningCount),
                context,
                plan,
                stopwatch);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is checked before each ECU target and before each job.
            log.Info(StringTable.hpr());
            return CodeGenerationResult.Failed(log.Messages, StringTable.hpj(), log.WarningCount, log.ErrorCount);
        }
        catch (Exception ex)
        {
            log.Error(StringTable.hps() + ex.Message);
            return CodeGenerationResult.Failed(log.Messages, StringTable.hpj(), log.WarningCount, log.ErrorCount);
        }
    }

    /// <summary>
    /// Swallows I/O and access errors so that a failed cleanup cannot turn a finished run into a
    /// failure.
    /// </summary>
    private static void TryDeleteDirectory(string path)
    {
        try
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, recursive: true);
            }
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }
}
