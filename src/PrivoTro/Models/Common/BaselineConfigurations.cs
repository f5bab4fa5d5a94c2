/*
 * Builds the default configuration for each of six modules, runs each one's own validation, and
 * turns the results into either a pass/fail flag with module-prefixed error strings or a
 * plain-text report. GetBaselineModuleReports is the shared source for both. BuildReportText also
 * adds the separate cross-module check from StackIntegrationValidator. Nothing is cached, so every
 * call rebuilds and revalidates the configurations.
 */
using System.Text;
using PrivoTro.Models.BswM;
using PrivoTro.Models.Dcm;
using PrivoTro.Models.Dem;
using PrivoTro.Models.EcuM;
using PrivoTro.Models.Nm;
using PrivoTro.Models.NvM;

namespace PrivoTro.Models.Common;

/// <summary>
/// Factory for baseline configurations across all supported modules, with their validation report.
/// </summary>
public static class BaselineConfigurations
{
    public static DcmConfig GetDcmConfig() => DcmConfig.CreateDefault();
    public static DemConfig GetDemConfig() => DemConfig.CreateDefault();
    public static NvMConfig GetNvMConfig() => NvMConfig.CreateDefault();
    public static EcuMConfig GetEcuMConfig() => EcuMConfig.CreateDefault();
    public static BswMConfig GetBswMConfig() => BswMConfig.CreateDefault();
    public static NmConfig GetNmConfig() => NmConfig.CreateDefault();

    /// <summary>
    /// Each call asks the factories again and validates the results. DCM is checked through
    /// ValidateConfig while the other five use Validate. The order of this list sets the order of
    /// the report sections.
    /// </summary>
    public static IReadOnlyList<BaselineModuleReport> GetBaselineModuleReports()
    {
        var dcm = GetDcmConfig();
        var dem = GetDemConfig();
        var nvm = GetNvMConfig();
        var ecu = GetEcuMConfig();
        var bswm = GetBswMConfig();
        var nm = GetNmConfig();

        return
        [
            new BaselineModuleReport("DCM", "Diagnostic Communication Manager", dcm.ValidateConfig()),
            new BaselineModuleReport("DEM", "Diagnostic Event Manager", dem.Validate()),
            new BaselineModuleReport("NvM", "Non-Volatile Memory Manager", nvm.Validate()),
            new BaselineModuleReport("EcuM", "ECU State Manager", ecu.Validate()),
            new BaselineModuleReport("BswM", "Basic Software Mode Manager", bswm.Validate()),
            new BaselineModuleReport("Nm", "Network Management (LIN)", nm.Validate())
        ];
    }

    public static bool TryValidateBaseline(out IReadOnlyList<string> allErrors)
    {
        var errors = new List<string>();
        foreach (var report in GetBaselineModuleReports())
        {
            // Each error is tagged with its module code, so a DEM error reads "DEM: " followed by
            // the message. Only entries in Validation.Errors are collected, not the other
            // findings.
            errors.AddRange(report.Validation.Errors.Select(e => $"{report.Module}: {e}"));
        }

        allErrors = errors;
        return errors.Count == 0;
    }

    public static string BuildReportText()
    {
        var sb = new StringBuilder();
        sb.AppendLine("EVT Pro — Baseline Integration Validation");
        // The round-trip "O" format stamps the time to sub-second precision, so two reports built
        // from identical configurations still differ in this line.
        sb.AppendLine($"Generated (UTC): {DateTime.UtcNow:O}");
        sb.AppendLine(new string('=', 64));
        sb.AppendLine();
        sb.AppendLine("Baseline configurations (UDS + NVM + EcuM + BswM + Nm)");
        sb.AppendLine(new string('-', 64));

        var reports = GetBaselineModuleReports();
        // Counted before the loop because the verdict line at the end needs it.
        var notReady = reports.Count(r => !r.IsReady);

        foreach (var report in reports)
        {
            var validation = report.Validation;
            var status = report.IsReady ? "VALID" : "INVALID";
            sb.AppendLine();
            sb.AppendLine($"{report.Module} — {status}");
            sb.AppendLine($"  {report.Summary}");
            sb.AppendLine($"  Errors: {validation.CountBySeverity(ConfigValidationSeverity.Error)}, " +
                          $"Warnings: {validation.CountBySeverity(ConfigValidationSeverity.Warning)}, " +
                          $"Hints: {validation.CountBySeverity(ConfigValidationSeverity.Hint)}");

            // Info findings are left out here, matching the counts line above, which covers only
            // errors, warnings and hints.
            foreach (var finding in validation.Findings.Where(f => f.Severity != ConfigValidationSeverity.Info))
            {
                sb.AppendLine($"  - {finding}");
            }
        }

        sb.AppendLine();
        sb.AppendLine("Cross-module integration");
        sb.AppendLine(new string('-', 64));

        // ValidateBaseline takes no arguments, so it does not see the reports gathered above; its
        // findings are printed after any integration notes.
        var stack = StackIntegrationValidator.ValidateBaseline();
        if (stack.IntegrationNotes.Count > 0)
        {
            sb.AppendLine("Integration notes:");
            foreach (var note in stack.IntegrationNotes)
                sb.AppendLine($"  - {note}");
        }

        foreach (var finding in stack.Findings)
            sb.AppendLine($"  - {finding}");

        sb.AppendLine();
        sb.AppendLine(new string('=', 64));

        var stackOk = !stack.HasErrors;

        // PASS needs both conditions: no module counted as not ready and stack.HasErrors false.
        if (notReady == 0 && stackOk)
        {
            sb.AppendLine("Result: PASS — all baselines are driver-compile-ready and cross-module wiring checks out.");
        }
        else
        {
            // The denominator 6 is written out and matches the six reports built above, so adding
            // a module means updating it here too. With two failing modules this prints "2/6".
            sb.AppendLine(
                $"Result: FAIL — {notReady}/6 config modules not ready; " +
                $"stack integration {(stackOk ? "OK" : "ERROR")}.");
        }

        return sb.ToString();
    }
}
