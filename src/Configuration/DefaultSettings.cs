/*
 * Supplies fixed settings as constants and read-only lists. Most list entries are localized
 * StringTable texts, evaluated once when the class is first used.
 */
using App.Localization;

namespace Configuration;

internal static class DefaultSettings
{
    public const string ProductName = "CAN Code Generator";

    public const string DefaultDatabaseFile = "demo.dbc";

    public static readonly IReadOnlyList<string> RequiredFileNames =
    [
        StringTable.fqi(),
        StringTable.fqj(),
        StringTable.fqk(),
        StringTable.fql(),
        StringTable.fqm()
    ];

    public static readonly IReadOnlyList<uint> CanIds = [100u, 500u, 101u, 400u, 200u];

    public static readonly IReadOnlyList<string> ExpectedFileNames =
    [
        StringTable.fqn(),
        StringTable.fqo(),
        StringTable.fqp(),
        StringTable.fqq(),
        StringTable.fqr()
    ];

    /// <summary>
    /// Each entry is a name ending that CodeValidator requires at least one generated file to have,
    /// and the missing-file issue names it.
    /// </summary>
    public static readonly string[] FileNamesToCheck =
    [
        StringTable.fqs(),
        StringTable.fpd(),
        StringTable.fpe(),
        StringTable.fqt()
    ];
}
