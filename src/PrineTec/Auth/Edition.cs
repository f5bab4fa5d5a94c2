/*
 * Fixed edition switches: the bypass check and both runtime flags return constants, while the
 * evaluation option is a settable static property that starts as false.
 */
using System.Runtime.CompilerServices;

namespace PrineTec.Auth;

public static class AuthBypass
{
    public static bool IsEnabled() => false;
}

internal static class EditionRuntime
{
    internal static bool EvaluationEnabled => true;

    internal static bool SimulationOnlyEnabled => true;
}

internal static class ObfuscatedConstants
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static int Value(int value) => value;
}

public static class PrineTecAuthOptions
{
    public static bool IsEvaluationVersion { get; set; }
}
