using System.ComponentModel;
using PrivoTro.Models.Common;

namespace PrivoTro.Models.EcuM;

/// <summary>
/// One wakeup source — a named wake event the state manager can report.
/// </summary>
public sealed class EcuMWakeupSource
{
    /// <summary>The source's C identifier.</summary>
    public string Name { get; set; } = C.DefaultNewName;

    /// <summary>The bus or pin the wakeup arrives on.</summary>
    public EcuMWakeupBus Source { get; set; }

    /// <summary>Whether the source participates at all.</summary>
    public bool Enabled { get; set; } = true;

    /// <summary>Whether a wakeup from this source must be validated.</summary>
    public bool ValidationRequired { get; set; } = true;

    /// <summary>Deep copy.</summary>
    public EcuMWakeupSource Clone() => new()
    {
        Name = Name,
        Source = Source,
        Enabled = Enabled,
        ValidationRequired = ValidationRequired,
        ValidationTimeoutMs = ValidationTimeoutMs,
    };

    /// <summary>The validation timeout of this source, in milliseconds.</summary>
    public int ValidationTimeoutMs { get; set; }
}

/// <summary>
/// The EcuM configuration root — the run/sleep/shutdown/post-run states, the default shutdown
/// target, the minimum run time, the wakeup sources and the startup/shutdown callbacks.
/// </summary>
public sealed class EcuMConfig
{
    /// <summary>Whether the RUN state is enabled.</summary>
    public bool RunStateEnabled { get; set; } = true;

    /// <summary>Whether the SLEEP state is enabled.</summary>
    public bool SleepStateEnabled { get; set; } = true;

    /// <summary>Whether the SHUTDOWN state is enabled.</summary>
    public bool ShutdownStateEnabled { get; set; } = true;

    /// <summary>Whether the POST-RUN state is enabled.</summary>
    public bool PostRunStateEnabled { get; set; }

    /// <summary>The target a normal shutdown lands on.</summary>
    public EcuMShutdownTarget DefaultShutdownTarget { get; set; }

    /// <summary>The minimum run time, in milliseconds. Zero is valid.</summary>
    public int RunMinimumTimeMs { get; set; }

    /// <summary>The wakeup sources.</summary>
    public BindingList<EcuMWakeupSource> WakeupSources { get; } = [];

    /// <summary>Whether wakeup validation is enabled.</summary>
    public bool WakeupValidationEnabled { get; set; } = true;

    /// <summary>The startup callback symbol.</summary>
    public string StartupCallback { get; set; } = C.EcuMDefaultStartupCallback;

    /// <summary>The shutdown callback symbol.</summary>
    public string ShutdownCallback { get; set; } = C.EcuMDefaultShutdownCallback;

    /// <summary>Deep copy for dirty-detection snapshots.</summary>
    public EcuMConfig Clone()
    {
        // Scalar settings are copied first; the wakeup list is filled afterwards because
        // WakeupSources has no setter.
        EcuMConfig copy = new()
        {
            RunStateEnabled = RunStateEnabled,
            SleepStateEnabled = SleepStateEnabled,
            ShutdownStateEnabled = ShutdownStateEnabled,
            PostRunStateEnabled = PostRunStateEnabled,
            DefaultShutdownTarget = DefaultShutdownTarget,
            RunMinimumTimeMs = RunMinimumTimeMs,
            WakeupValidationEnabled = WakeupValidationEnabled,
            StartupCallback = StartupCallback,
            ShutdownCallback = ShutdownCallback,
        };
        // Each source is cloned so that editing the copy leaves the snapshot unchanged for dirty
        // detection.
        foreach (EcuMWakeupSource source in WakeupSources)
        {
            copy.WakeupSources.Add(source.Clone());
        }
        return copy;
    }

    /// <summary>Seed configuration with two wakeup sources.</summary>
    public static EcuMConfig CreateDefault() => new()
    {
        WakeupSources =
        {
            new() { Name = C.EcuMDefaultSourceCan, Source = EcuMWakeupBus.Can, ValidationRequired = true },
            new() { Name = C.EcuMDefaultSourceFr, Source = EcuMWakeupBus.ExternalPin, ValidationRequired = false },
        },
    };

    /// <summary>Validates the current settings.</summary>
    public ConfigValidation Validate() => new EcuMConfigValidator().Validate(this);
}
