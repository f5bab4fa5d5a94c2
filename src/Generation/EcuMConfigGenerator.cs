/*
 * Turns an EcuM configuration into the text placeholders and boolean flags used to fill the EcuM
 * templates. The configuration is validated first, and the validation result is passed unchanged
 * to the inherited Generate overload together with the placeholders, the flags and the optional
 * template root. Wakeup sources are walked once, in list order, to build two parallel C
 * initializer tables that share the same generated symbol on each row.
 */
using System.Globalization;
using System.Text;
using Configuration;
using PrivoTro.Models.Common;
using PrivoTro.Models.EcuM;

namespace Generation;

/// <summary>
/// Generates EcuM wakeup configuration templates from an EcuM configuration.
/// </summary>
internal sealed class EcuMConfigGenerator : TemplateGeneratorBase
{
    /// <inheritdoc />
    public override string TemplateFolderName => "EcuM";

    /// <inheritdoc />
    protected override string Category => "EcuM";

    /// <inheritdoc />
    protected override string ModuleDisplayName => "EcuM";

    /// <summary>
    /// Generates EcuM configuration files from the supplied EcuM configuration.
    /// </summary>
    /// <param name="config">Source EcuM configuration.</param>
    /// <param name="templateRootOverride">Optional template override.</param>
    /// <returns>Generation result.</returns>
    public GeneratedOutput Generate(EcuMConfig config, string? templateRootOverride = null)
    {
        ArgumentNullException.ThrowIfNull(config);

        // The validation result is not inspected here, so placeholders and flags are built
        // whatever it reports.
        var validation = config.Validate();
        return Generate(validation, BuildPlaceholders(config), BuildFlags(config), templateRootOverride);
    }

    private static IReadOnlyDictionary<string, string> BuildPlaceholders(EcuMConfig config)
    {
        var wakeupStructureRows = new StringBuilder();
        var wakeupSourceRows = new StringBuilder();
        // Position of the source in WakeupSources, counting from 0; it is written into the
        // structure table as the source's index.
        ushort index = 0;
        foreach (var wakeupSource in config.WakeupSources)
        {
            // The same symbol is used in both tables so their rows line up source by source.
            var symbol = "EvCfg_wus_" + ConfigNaming.ToIdentifierName(wakeupSource.Name);
            // Any bus value other than Can, Lin or Ethernet falls back to the internal wakeup
            // macro.
            var busMacro = wakeupSource.Source switch
            {
                EcuMWakeupBus.Can => "EV_CFG_ECUM_WAKEUP_BUS_CAN",
                EcuMWakeupBus.Lin => "EV_CFG_ECUM_WAKEUP_BUS_LIN",
                EcuMWakeupBus.Ethernet => "EV_CFG_ECUM_WAKEUP_BUS_ETHERNET",
                _ => "EV_CFG_ECUM_WAKEUP_BUS_INTERNAL"
            };

            // A source's own validation request counts only while the global switch is on; with
            // the global switch off and the source's flag on, the row gets EV_CFG_NO.
            var validationRequired = config.WakeupValidationEnabled && wakeupSource.ValidationRequired;
            // Negative timeouts are clamped, so -5 is written as 0.
            var timeoutMs = Math.Max(0, wakeupSource.ValidationTimeoutMs);

            // The tripled braces emit literal C braces and the format ",-24" left-aligns the
            // symbol in 24 columns; for index 0 the row reads "    {EvCfg_wus_…, 0u},".
            _ = wakeupStructureRows.AppendLine($"    {{{symbol,-24}, {index}u}},");
            _ = wakeupSourceRows.AppendLine(
                $"    {{{symbol}, {busMacro}, {ToYesNo(wakeupSource.Enabled)}, {ToYesNo(validationRequired)}, {timeoutMs}}},"
            );
            index++;
        }

        // Any target other than Sleep or Off maps to post-run.
        var shutdownTargetMacro = config.DefaultShutdownTarget switch
        {
            EcuMShutdownTarget.Sleep => "ECUM_STATE_SLEEP",
            EcuMShutdownTarget.Off => "ECUM_STATE_OFF",
            _ => "ECUM_STATE_POST_RUN"
        };

        // Trailing line breaks are trimmed so the template decides how each table ends. An empty
        // structure table gets a C comment row, but an empty source table becomes an empty string.
        // Callback names are trimmed before insertion.
        return new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["ECUM_WAKEUP_SOURCE_COUNT"] = config.WakeupSources.Count.ToString(CultureInfo.InvariantCulture),
            ["ECUM_RUN_STATE_ENABLED"] = ToTrueFalse(config.RunStateEnabled),
            ["ECUM_SLEEP_STATE_ENABLED"] = ToTrueFalse(config.SleepStateEnabled),
            ["ECUM_SHUTDOWN_STATE_ENABLED"] = ToTrueFalse(config.ShutdownStateEnabled),
            ["ECUM_POSTRUN_STATE_ENABLED"] = ToTrueFalse(config.PostRunStateEnabled),
            ["ECUM_VALIDATION_ENABLED"] = ToTrueFalse(config.WakeupValidationEnabled),
            ["ECUM_DEFAULT_SHUTDOWN_TARGET"] = shutdownTargetMacro,
            ["ECUM_RUN_MINIMUM_TIME_MS"] = Math.Max(0, config.RunMinimumTimeMs).ToString(CultureInfo.InvariantCulture),
            ["ECUM_WAKEUP_STRUCTURE"] = wakeupStructureRows.Length > 0
                ? wakeupStructureRows.ToString().TrimEnd('\r', '\n')
                : "    /* no wakeup sources configured */",
            ["ECUM_WAKEUP_SOURCE_TABLE"] = wakeupSourceRows.ToString().TrimEnd('\r', '\n'),
            ["ECUM_STARTUP_CALLBACK"] = config.StartupCallback.Trim(),
            ["ECUM_SHUTDOWN_CALLBACK"] = config.ShutdownCallback.Trim()
        };
    }

    /// <summary>
    /// A callback counts as present only when it is not blank, which matches the trimmed
    /// placeholder being non-empty.
    /// </summary>
    private static IReadOnlyDictionary<string, bool> BuildFlags(EcuMConfig config)
    {
        return new Dictionary<string, bool>(StringComparer.Ordinal)
        {
            ["HasWakeupSources"] = config.WakeupSources.Count > 0,
            ["HasStartupCallback"] = !string.IsNullOrWhiteSpace(config.StartupCallback),
            ["HasShutdownCallback"] = !string.IsNullOrWhiteSpace(config.ShutdownCallback)
        };
    }

    /// <summary>
    /// Module-level switches use the TRUE/FALSE macros, while per-source table columns use YES/NO
    /// through ToYesNo.
    /// </summary>
    private static string ToTrueFalse(bool value) => value ? "EV_CFG_TRUE" : "EV_CFG_FALSE";

    private static string ToYesNo(bool value) => value ? "EV_CFG_YES" : "EV_CFG_NO";
}
