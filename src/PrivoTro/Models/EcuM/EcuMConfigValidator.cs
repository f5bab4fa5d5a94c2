/*
 * Checks an EcuM configuration and collects every finding in one ConfigValidationBuilder, which is
 * turned into the returned ConfigValidation at the end. The state switches, the minimum run time
 * and the default shutdown target are checked first, then both callbacks through ValidateCallback,
 * then each wakeup source in list order. The wakeup-source loop keeps two sets across iterations,
 * one for display names and one for generated macro names, so each duplicate is reported when its
 * second occurrence is reached.
 */
using PrivoTro.Models.Common;

namespace PrivoTro.Models.EcuM;

/// <summary>
/// Semantic check of the ECU state manager configuration.
///
/// Errors are a post-run state without a run state, a negative minimum run time, unnamed or
/// duplicate wakeup sources, an out-of-range validation timeout, or a callback that is not a C
/// identifier. Warnings and hints flag settings that are accepted but likely unintended.
/// </summary>
public sealed class EcuMConfigValidator
{
    /// <summary>Validates the EcuM configuration.</summary>
    public ConfigValidation Validate(EcuMConfig config)
    {
        ArgumentNullException.ThrowIfNull(config);
        ConfigValidationBuilder builder = new();

        if (!config.RunStateEnabled)
        {
            builder.AddWarning(C.ValidateEcuMRunState, C.ValidateEcuMRunStateMsg);
        }
        // Only a hint: sleep without shutdown is accepted.
        if (config.SleepStateEnabled && !config.ShutdownStateEnabled)
        {
            builder.AddHint(C.ValidateEcuMSleepState, C.ValidateEcuMSleepStateMsg);
        }
        if (config.PostRunStateEnabled && !config.RunStateEnabled)
        {
            builder.AddError(C.ValidateEcuMPostRunState, C.ValidateEcuMPostRunStateMsg);
        }
        if (config.RunMinimumTimeMs < 0)
        {
            builder.AddError(C.ValidateEcuMRunMinTime, C.ValidateEcuMRunMinTimeMsg);
        }
        // Only a Sleep target with sleep disabled is flagged; other targets are not checked
        // against the state switches here.
        if (config.DefaultShutdownTarget == EcuMShutdownTarget.Sleep && !config.SleepStateEnabled)
        {
            builder.AddWarning(C.ValidateEcuMShutdownTarget, C.ValidateEcuMShutdownTargetMsg);
        }

        // Both callbacks share one rule and differ only in the category their error is filed
        // under.
        ValidateCallback(builder, C.ValidateEcuMStartupCallback, config.StartupCallback);
        ValidateCallback(builder, C.ValidateEcuMShutdownCallback, config.ShutdownCallback);

        if (config.WakeupSources.Count == 0)
        {
            builder.AddWarning(C.ValidateEcuMWakeupSources, C.ValidateEcuMWakeupSourcesMsg);
        }
        // Display names are compared ignoring case, so "CanWakeup" and "canwakeup" are reported as
        // duplicates. Unnamed sources all show as C.NotConfigured, so a second unnamed source also
        // counts as a duplicate.
        HashSet<string> seenDisplayNames = new(StringComparer.OrdinalIgnoreCase);
        // Generated macro names are compared exactly, since they are C identifiers and C is
        // case-sensitive.
        HashSet<string> seenCIds = new(StringComparer.Ordinal);
        foreach (EcuMWakeupSource source in config.WakeupSources)
        {
            string display = string.IsNullOrWhiteSpace(source.Name) ? C.NotConfigured : source.Name.Trim();
            if (string.IsNullOrWhiteSpace(source.Name))
            {
                builder.AddError(C.ValidateEcuMWakeupSource, C.ValidateEcuMWakeupSourceNameMsg);
            }
            else if (!ConfigNaming.IsValidIdentifier(source.Name.Trim()))
            {
                builder.AddWarning(C.ValidateEcuMWakeupSource, '\'' + display + C.ValidateEcuMWakeupSourceNameFormat);
            }
            if (!seenDisplayNames.Add(display))
            {
                builder.AddError(C.ValidateEcuMWakeupSource, $"Wakeup source '{display}' is used more than once.");
            }

            // Each source becomes a macro named after its C identifier; two sources must not map
            // to the same macro.
            string cId = C.EcuMWakeupBitMacroPrefix + ConfigNaming.ToIdentifierName(source.Name);
            if (!seenCIds.Add(cId))
            {
                builder.AddError(C.ValidateEcuMWakeupSource, $"Wakeup source '{display}' aliases '{cId}', which is already defined by another source.");
            }

            // This hint needs both conditions: the source asks for validation and the global
            // validation switch is off.
            if (source?.ValidationRequired == true && !config.WakeupValidationEnabled)
            {
                builder.AddHint(C.ValidateEcuMWakeupValidation, '\'' + display + "' requests validation, but run-state validation is disabled.");
            }

            // The accepted range is 0 to 65535 inclusive. For example, 70000 is an error and 0 is
            // accepted. The orphan-timeout hint is only checked when the value is in range.
            if (source.ValidationTimeoutMs is < 0 or > 65_535)
            {
                builder.AddError(C.ValidateEcuMWakeupTimeout, '\'' + display + C.ValidateEcuMWakeupTimeoutMsg);
            }
            else if (source.ValidationTimeoutMs > 0 && !source.ValidationRequired)
            {
                builder.AddHint(C.ValidateEcuMWakeupTimeout,
                    '\'' + display + C.ValidateEcuMWakeupTimeoutOrphanMsg);
            }
        }

        return builder.Build();
    }

    private static void ValidateCallback(ConfigValidationBuilder builder, string category, string callback)
    {
        // An empty or whitespace-only callback passes silently, so leaving a callback unset is
        // accepted.
        if (string.IsNullOrWhiteSpace(callback))
        {
            return;
        }
        if (!ConfigNaming.IsValidIdentifier(callback.Trim()))
        {
            builder.AddError(category, '\'' + callback.Trim() + C.ValidateEcuMCallbackInvalidMsg);
        }
    }
}
