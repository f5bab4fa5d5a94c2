/*
 * Turns a network database into conversion reports and writes them to a generation log, then
 * prints baseline module and stack integration findings to the console. Each report method fills
 * Findings from one DatabaseValidator call, and ConversionReport works out its counts from that
 * list. WriteReport logs the findings and summary lines, and it fails only in Strict mode when
 * errors exist. PrintSummary adds up errors and warnings from both sources to choose the exit
 * code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Dbc;
using App.Localization;
using Configuration;
using PrivoTro.Models;
using PrivoTro.Models.Common;

namespace Generation
{
    #region Validation Engine

    /// <summary>
    /// Builds conversion reports for a network database and writes them to a generation log.
    /// </summary>
    internal sealed class ConversionReporter : IConversionReporter
    {
        /// <summary>
        /// Uses DatabaseValidator.CollectDatabaseMessages, while CreateDetailedReport uses
        /// ValidateDatabase.
        /// </summary>
        public ConversionReport CreateReport(NetworkDatabase db)
        {
            // A null database throws here, before any validator runs.
            ArgumentNullException.ThrowIfNull(db, nameof(db));
            return new ConversionReport
            {
                Findings = DatabaseValidator.CollectDatabaseMessages(db)
            };
        }

        public ConversionReport CreateDetailedReport(NetworkDatabase db)
        {
            ArgumentNullException.ThrowIfNull(db, nameof(db));
            return new ConversionReport
            {
                Findings = DatabaseValidator.ValidateDatabase(db)
            };
        }

        public bool WriteReport(ConversionReport report, ValidationMode mode, IGenerationLog log)
        {
            ArgumentNullException.ThrowIfNull(report, nameof(report));
            ArgumentNullException.ThrowIfNull(log, nameof(log));

            foreach (var message in report.Findings.Take(40))
            {
                string line = $"{StringTable.dzr()}{message.Level}  {message.Text}";
                // Each line goes to the log channel matching its level. Any level other than Error
                // or Warning goes to Info.
                switch (message.Level)
                {
                    case ConversionMessageLevel.Error:
                        log.Error(line);
                        break;
                    case ConversionMessageLevel.Warning:
                        log.Warning(line);
                        break;
                    default:
                        log.Info(line);
                        break;
                }
            }

            if (report.Findings.Count > 40)
                log.Info($"{StringTable.hlm()}{report.Findings.Count - 40}{StringTable.hon()}");

            // The counts cover every finding, not just the 40 that were logged.
            log.Info($"{StringTable.hoo()}{report.ErrorCount}{StringTable.hop()}{report.WarningCount}{StringTable.ftm()}");

            if (report.HasErrors)
            {
                // Takes the text of the first error in list order. The ?. operator keeps a null,
                // and the whitespace check below skips logging a missing or blank text.
                string firstError = report.Findings.FirstOrDefault(m => m.Level == ConversionMessageLevel.Error)?.Text;
                if (!string.IsNullOrWhiteSpace(firstError))
                    log.Info(StringTable.hoq() + firstError);
                log.Info(StringTable.hor());
            }
            else if (report.WarningCount > 0)
            {
                // This note is logged only when there are warnings but no errors.
                log.Info(StringTable.hos());
            }

            // Only Strict mode with errors returns false. Other modes log everything and still
            // return true.
            if (mode == ValidationMode.Strict && report.HasErrors)
            {
                log.Error($"{StringTable.hot()}{report.ErrorCount}{StringTable.hou()}");
                return false;
            }

            return true;
        }
    }

    #endregion
}

namespace Configuration
{
    /// <summary>
    /// Validation result set for conversion messages.
    /// </summary>
    internal sealed class ConversionReport
    {
        /// <summary>
        /// Starts as an empty array, so a report built without findings has zero counts and
        /// HasErrors is false.
        /// </summary>
        public IReadOnlyList<ConversionMessage> Findings { get; init; } = Array.Empty<ConversionMessage>();

        /// <summary>
        /// Enumerates Findings again on every access, and WriteReport reads this several times.
        /// </summary>
        public int ErrorCount => Findings.Count(r => r.Level == ConversionMessageLevel.Error);

        public int WarningCount => Findings.Count(r => r.Level == ConversionMessageLevel.Warning);

        public bool HasErrors => ErrorCount > 0;
    }

    #region Console Summary

    /// <summary>
    /// Prints baseline module and stack integration findings to the console.
    /// </summary>
    internal static class ValidationConsolePrinter
    {
        /// <summary>
        /// Prints the validation summary and returns the process exit code.
        /// </summary>
        public static int PrintSummary()
        {
            Console.WriteLine("[PHASE TWO VALIDATION ENGINE]");
            Console.WriteLine(new string('=', 62));
            Console.WriteLine();

            // Loads both sources before printing. The baseline module reports come from
            // BaselineConfigurations and the stack results from StackIntegrationValidator.
            var modules = BaselineConfigurations.GetBaselineModuleReports();
            var stackReport = StackIntegrationValidator.ValidateBaseline();

            int totalErrors = 0;
            int totalWarnings = 0;

            foreach (var module in modules)
            {
                // PASS or FAIL comes from IsReady, not from the error count shown below it.
                string status = module.IsReady ? "PASS" : "FAIL";
                Console.WriteLine($"  {module.Module,-6} {status}  {module.Summary}");
                Console.WriteLine($"    Errors: {module.Validation.CountBySeverity(ConfigValidationSeverity.Error)} " +
                                  $"Warnings: {module.Validation.CountBySeverity(ConfigValidationSeverity.Warning)} " +
                                  $"Hints: {module.Validation.CountBySeverity(ConfigValidationSeverity.Hint)}");

                // Findings at Pass severity are left out of the per-module listing.
                foreach (var finding in module.Validation.Findings.Where(r =>
                    r.Severity != ConfigValidationSeverity.Pass))
                {
                    PrintFinding(finding);
                }

                // Only errors and warnings feed the totals, so hints are shown but never counted.
                totalErrors += module.Validation.CountBySeverity(ConfigValidationSeverity.Error);
                totalWarnings += module.Validation.CountBySeverity(ConfigValidationSeverity.Warning);
                Console.WriteLine();
            }

            Console.WriteLine("  STACK INTEGRATION FINDINGS");
            Console.WriteLine(new string('-', 62));

            // Integration notes print in green as PASS and do not affect the totals.
            foreach (var note in stackReport.IntegrationNotes)
            {
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine($"    PASS {note}");
                Console.ResetColor();
            }

            // Stack findings are counted one by one. Anything that is not an Error or Warning adds
            // to neither total.
            foreach (var finding in stackReport.Findings)
            {
                PrintFinding(finding);
                if (finding.Severity == ConfigValidationSeverity.Error)
                    totalErrors++;
                else if (finding.Severity == ConfigValidationSeverity.Warning)
                    totalWarnings++;
            }

            Console.WriteLine();
            Console.WriteLine(new string('=', 62));

            // Only errors decide the exit code. For example, 0 errors and 3 warnings print the ALL
            // PASS line and return 0.
            bool isLaunchReady = totalErrors == 0;

            string summary = totalErrors > 0
                ? $"  ERRORS: {totalErrors}, WARNINGS: {totalWarnings} -> NOT PRODUCTION READY"
                : $"  ALL PASS: GIS Stack integration correctly maps UM12845 / SES User Manual §6-11 (warnings: {totalWarnings})";

            Console.WriteLine(summary);
            return isLaunchReady ? 0 : 1;
        }

        /// <summary>
        /// Error prints red, Warning prints yellow, and every other severity prints cyan.
        /// </summary>
        private static void PrintFinding(ConfigValidationFinding finding)
        {
            var color = finding.Severity switch
            {
                ConfigValidationSeverity.Error => ConsoleColor.Red,
                ConfigValidationSeverity.Warning => ConsoleColor.Yellow,
                _ => ConsoleColor.Cyan
            };

            Console.ForegroundColor = color;
            // The severity is upper-cased and left-padded to 8 characters so the parameter names
            // line up.
            Console.WriteLine($"      {finding.Severity.ToString().ToUpperInvariant(),-8} {finding.Parameter}  {finding.Message}");
            // Resets the color so later console output does not keep it.
            Console.ResetColor();
        }
    }

    #endregion
}
