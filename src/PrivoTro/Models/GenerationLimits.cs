namespace PrivoTro.Models;

/// <summary>
/// The limits of the free version. This build is the free version; nothing turns the limits off.
/// </summary>
public static class GenerationLimits
{
    public static bool FreeVersion => true;

    /// <summary>The most CAN messages selected for generation, and the most LIN frames.</summary>
    public const int FreeVersionMaxMessages = 10;

    /// <summary>The most ECUs selected for generation.</summary>
    public const int FreeVersionMaxNodes = 2;

    public const int FreeVersionMaxScheduleTables = 2;

    /// <summary>The most entries of a module page's main list (NvM blocks, BswM rules, NM channels).</summary>
    public const int FreeVersionMaxElements = 10;

    public static string FormatNeuronLimitMessage(int messageCount)
        => $"The free version generates at most {FreeVersionMaxMessages} messages; this database selects {messageCount}.";

    /// <summary>The LIN page's limit message.</summary>
    public static string alq(int frameCount, int tableCount)
        => $"The free version keeps at most {FreeVersionMaxMessages} frames and {FreeVersionMaxScheduleTables} schedule tables; this network has {frameCount} frames and {tableCount} tables.";
}

/// <summary>
/// Whether a count goes over a free-version limit. Each check passes when the limits do not apply.
/// </summary>
public static class FreeVersionPolicy
{
    public static bool ExceedsNodeLimit(int nodeCount, bool applyLimits)
        => applyLimits && nodeCount > GenerationLimits.FreeVersionMaxNodes;

    public static bool ExceedsNeuronLimit(int messageCount, bool applyLimits)
        => applyLimits && messageCount > GenerationLimits.FreeVersionMaxMessages;

    /// <summary>The LIN page's check: too many frames or too many schedule tables.</summary>
    public static bool alm(int frameCount, int tableCount, bool applyLimits)
        => applyLimits && (frameCount > GenerationLimits.FreeVersionMaxMessages
                           || tableCount > GenerationLimits.FreeVersionMaxScheduleTables);
}
