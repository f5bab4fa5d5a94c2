/*
 * Runs DBC and environment checks and reports each outcome as a list of ValidationResult rows
 * instead of throwing. Each public method builds its own list, adds Fail rows for problems, and
 * usually adds one Ok summary only when nothing failed. ThrowOnErrors turns such a list into an
 * exception. The file-based checks share a pattern: a missing path or a loader exception adds one
 * Fail and returns early, so later checks never run on a database that did not load.
 * ValidateXmlSyntax and ValidateDbcText invert the usual sense and pass when the input is
 * rejected.
 */
using System.Xml.Linq;
using App.Dbc;
using App.Localization;
using Configuration;
using PrivoTro.Models;
using Generation;

namespace App.Dialogs;

/// <summary>
/// Central DBC validation: structural checks, round-trip, and conversion diagnostics.
/// </summary>
internal static class DatabaseValidator
{
    /// <summary>
    /// Runs the environment checks; optionally also validates a user-provided DBC path if present.
    /// </summary>
    public static IReadOnlyList<ValidationResult> ValidateDbcFiles(string? demoDbcPath = null)
    {
        var results = new List<ValidationResult>();
        // Toolchain checks run first and always add a row, so the returned list is never empty.
        AppendToolchainChecks(results);
        // A blank or nonexistent path skips the file checks without adding any row, so a caller
        // cannot tell "no file" from "not requested".
        if (!string.IsNullOrWhiteSpace(demoDbcPath) && File.Exists(demoDbcPath))
            AppendFileChecks(demoDbcPath, results);
        return results;
    }

    /// <summary>Throws <see cref="InvalidOperationException"/> if any check is an error.</summary>
    public static void ThrowOnErrors(IReadOnlyList<ValidationResult> results)
    {
        // Only the first error's message is raised and later errors are dropped. Ok rows are
        // ignored, and an empty list never throws.
        var firstError = results.FirstOrDefault(x => x.IsError);
        if (firstError is not null)
            throw new InvalidOperationException(firstError.Message);
    }

    /// <summary>Structured checks for an in-memory database (e.g. open file without a natural single path).</summary>
    public static IReadOnlyList<ValidationResult> ValidateDatabase(NetworkDatabase db)
    {
        var results = new List<ValidationResult>();
        // A null database throws here instead of producing a Fail row.
        ArgumentNullException.ThrowIfNull(db);
        // An empty database yields exactly one Fail and skips every later check, including the Ok
        // summary.
        if (db.Messages.Count == 0)
        {
            results.Add(Fail(StringTable.ValidationNoMessages));
            return results;
        }

        // Messages with CAN id 0 are left out of the grouping, so several id-0 messages are never
        // reported. Each duplicated id gives one row, so three messages sharing one id add a
        // single Fail.
        foreach (var duplicate in db.Messages.Where(m => m.CanId != 0).GroupBy(m => m.CanId).Where(x => x.Count() > 1))
            results.Add(Fail($"{StringTable.ValidationDuplicateCanIdPrefix}{duplicate.Key}{StringTable.ValidationDuplicateCanIdSuffix}"));

        foreach (var signal in db.Signals)
        {
            // Each signal is checked on its own, so one signal can add both this row and the
            // unknown-message row below.
            if (signal.StartBit < 0 || signal.BitLength <= 0)
                results.Add(Fail(StringTable.ValidationSignalBitLayout + signal.SignalName + StringTable.ValidationSignalBitLayoutSuffix));
            // A signal belongs to a message by name, compared case-insensitively, not by CAN id.
            if (db.Messages.FirstOrDefault(m => m.MessageName.Equals(signal.MessageName, StringComparison.OrdinalIgnoreCase)) is null)
                results.Add(Fail(StringTable.ValidationSignalBitLayout + signal.SignalName + StringTable.ValidationUnknownMessageSuffix));
        }

        // Only error-level issues from NetworkDatabaseValidator are copied; any other issues are
        // dropped.
        foreach (var issue in NetworkDatabaseValidator.Validate(db).Where(x => x.IsError))
            results.Add(Fail(issue.Message));

        // The summary counts appear only when no earlier row was added, which here means no
        // failure.
        if (results.Count == 0)
            results.Add(Ok($"{StringTable.ValidationOkPrefix}{db.Messages.Count}{StringTable.ValidationOkMiddle}{db.Signals.Count}{StringTable.ValidationOkEcusMiddle}{db.Ecus.Count}{StringTable.ValidationOkSuffix}"));
        return results;
    }

    /// <summary>Expects exactly this network, message, one signal, and two ECUs (the same fixed demo topology).</summary>
    public static IReadOnlyList<ValidationResult> ValidateDbcFile(string dbcPath)
    {
        var results = new List<ValidationResult>();
        if (!File.Exists(dbcPath))
        {
            results.Add(Fail(StringTable.ValidationMissingFilePrefix + dbcPath + StringTable.ValidationPeriod));
            return results;
        }

        NetworkDatabase db;
        try
        {
            // The file is read once, and its text is passed along with the path to the XML loader.
            db = DatabaseLoader.LoadXmlDatabase(dbcPath, File.ReadAllText(dbcPath));
        }
        catch (Exception ex)
        {
            results.Add(Fail(StringTable.ValidationParseFailedPrefix + ex.Message));
            return results;
        }

        // From here on the checks are independent, so one file can collect several Fail rows.
        if (!db.Network.NetworkName.Equals(StringTable.ExpectedNetworkName, StringComparison.OrdinalIgnoreCase))
            results.Add(Fail(StringTable.ValidationNetworkNamePrefix + db.Network.NetworkName + StringTable.ValidationPeriod));
        if (db.Messages.Count != 1)
            results.Add(Fail(StringTable.ValidationExpectedOneMessage + db.Messages.Count + StringTable.ValidationExpectedTail));
        else
        {
            var message = db.Messages[0];
            if (!message.MessageName.Equals(StringTable.ExpectedMessageName, StringComparison.OrdinalIgnoreCase))
                results.Add(Fail(StringTable.ValidationMessageNamePrefix + message.MessageName + StringTable.ValidationPeriod));
            // The single message must carry CAN id 0x100, which is 256.
            if (message.CanId != 0x100)
                results.Add(Fail(StringTable.ValidationCanIdMessage + message.CanId + StringTable.ValidationExpectedTail));
        }

        // The signal name is compared only when there is exactly one signal. With a different
        // count, only the count failure is reported.
        if (db.Signals.Count != 1)
            results.Add(Fail(StringTable.ValidationExpectedOneSignal + db.Signals.Count + StringTable.ValidationExpectedTail));
        else if (!db.Signals[0].SignalName.Equals(StringTable.ExpectedSignalName, StringComparison.OrdinalIgnoreCase))
            results.Add(Fail(StringTable.ValidationSignalNamePrefix + db.Signals[0].SignalName + StringTable.ValidationPeriod));

        if (db.Ecus.Count != 2)
            results.Add(Fail(StringTable.ValidationExpectedTwoEcus + db.Ecus.Count + StringTable.ValidationExpectedTail));

        // This summary text is a literal rather than a StringTable entry.
        if (results.Count == 0)
            results.Add(Ok("Bundled demo DBC matches the expected layout (1 message, 1 signal, 2 ECUs)."));
        return results;
    }

    /// <summary>Round-trip: parse → <see cref="DatabaseLoader.SerializeDatabase(NetworkDatabase)"/> → parse; structure must match.</summary>
    public static IReadOnlyList<ValidationResult> ValidateRoundTrip(string dbcPath)
    {
        var results = new List<ValidationResult>();
        if (!File.Exists(dbcPath))
        {
            results.Add(Fail(StringTable.ValidationRoundTripMissing + dbcPath + StringTable.ValidationPeriod));
            return results;
        }

        NetworkDatabase first;
        string serializedXml;
        NetworkDatabase second;
        try
        {
            // Each of the three stages has its own try block, so the Fail row names the stage that
            // threw and stops the remaining stages.
            first = DatabaseLoader.LoadDbcFile(dbcPath, File.ReadAllText(dbcPath));
        }
        catch (Exception ex)
        {
            results.Add(Fail(StringTable.ValidationRoundTripStep1 + ex.Message));
            return results;
        }

        try
        {
            serializedXml = DatabaseLoader.SerializeDatabase(first);
        }
        catch (Exception ex)
        {
            results.Add(Fail(StringTable.ValidationRoundTripStep2 + ex.Message));
            return results;
        }

        try
        {
            // The serialized XML is parsed straight from the string under a fixed label, without
            // being written to disk.
            second = DatabaseLoader.LoadXmlDatabase("roundtrip.m", serializedXml);
        }
        catch (Exception ex)
        {
            results.Add(Fail(StringTable.ValidationRoundTripStep3 + ex.Message));
            return results;
        }

        // A count mismatch does not stop the per-message comparison below, so lost messages are
        // still named individually.
        if (second.Messages.Count != first.Messages.Count)
            results.Add(Fail(StringTable.ValidationRoundTripCount + first.Messages.Count + StringTable.ValidationRoundTripSeparator + second.Messages.Count + StringTable.ValidationExpectedTail));
        foreach (var message in first.Messages)
        {
            // Messages are paired by name, case-insensitively. If names repeat after reload, the
            // first match is used.
            var reloaded = second.Messages.FirstOrDefault(x => x.MessageName.Equals(message.MessageName, StringComparison.OrdinalIgnoreCase));
            if (reloaded is null)
                results.Add(Fail(StringTable.ValidationRoundTripLostPrefix + message.MessageName + StringTable.ValidationPeriod));
            else if (reloaded.CanId != message.CanId)
                results.Add(Fail($"{StringTable.ValidationRoundTripIdPrefix}{message.MessageName}{StringTable.ValidationRoundTripIdMiddle}{message.CanId}{StringTable.ValidationRoundTripSeparator}{reloaded.CanId}{StringTable.ValidationExpectedTail}"));
        }

        // Only a drop in the signal count fails. A reload that yields more signals than the first
        // parse still passes.
        if (second.Signals.Count < first.Signals.Count)
            results.Add(Fail(StringTable.ValidationRoundTripSignalsPrefix + first.Signals.Count + StringTable.ValidationRoundTripSeparator + second.Signals.Count + StringTable.ValidationExpectedTail));

        // The success summary reports the reloaded counts, not the original ones.
        if (results.Count == 0)
            results.Add(Ok(StringTable.ValidationRoundTripOkPrefix + second.Messages.Count + StringTable.ValidationRoundTripOkMiddle + second.Signals.Count + StringTable.ValidationSignalsSuffix));
        return results;
    }

    /// <summary>Loads the file and expects it to hold no messages.</summary>
    public static IReadOnlyList<ValidationResult> ValidateMessageCount(string dbcPath)
    {
        var results = new List<ValidationResult>();
        if (!File.Exists(dbcPath))
        {
            results.Add(Fail(StringTable.ValidationMessageCountMissing + dbcPath + StringTable.ValidationPeriod));
            return results;
        }
        try
        {
            // The try covers both the load and the count check. Success here means the file loaded
            // and held zero messages.
            var db = DatabaseLoader.LoadXmlDatabase(dbcPath, File.ReadAllText(dbcPath));
            if (db.Messages.Count != 0)
                results.Add(Fail($"{StringTable.ValidationMessageCountUnexpected}{db.Messages.Count}{StringTable.ValidationExpectedTail}"));
            else
                results.Add(Ok(StringTable.ValidationMessageCountOk));
        }
        catch (Exception ex)
        {
            results.Add(Fail(StringTable.ValidationMessageCountFailed + ex.Message));
        }
        return results;
    }

    /// <summary>Passes when the text is not well-formed XML.</summary>
    public static IReadOnlyList<ValidationResult> ValidateXmlSyntax(string text)
    {
        var results = new List<ValidationResult>();
        try
        {
            // The parsed document is discarded. Reaching the next line means the text parsed,
            // which this check counts as a failure.
            XDocument.Parse(text, LoadOptions.PreserveWhitespace);
            results.Add(Fail(StringTable.ValidationXmlParsed));
        }
        catch (Exception)
        {
            // Any exception counts as rejection and produces the single Ok row.
            results.Add(Ok(StringTable.ValidationXmlRejected));
        }
        return results;
    }

    /// <summary>Passes when the DBC text is rejected or yields no messages.</summary>
    public static IReadOnlyList<ValidationResult> ValidateDbcText(string dbcText, string label = "Invalid DBC")
    {
        var results = new List<ValidationResult>();
        NetworkDatabase db;
        try
        {
            // The text is parsed under a fixed file name from StringTable. The caller's label
            // prefixes every row instead.
            db = DatabaseLoader.LoadDbcFile(StringTable.DbcTextFileName, dbcText);
        }
        catch (Exception ex)
        {
            // A parser exception is the passing case, and the exception message is kept in the Ok
            // row.
            results.Add(Ok(label + StringTable.ValidationDbcTextRejectedSeparator + ex.Message));
            return results;
        }

        // Parsed text that still yields messages fails. Text that parses into an empty database
        // passes.
        if (db.Messages.Count > 0)
            results.Add(Fail($"{label}{StringTable.ValidationDbcTextAcceptedMiddle}{db.Messages.Count}{StringTable.ValidationMessagesSuffix}"));
        else
            results.Add(Ok(label + StringTable.ValidationDbcTextEmptySuffix));
        return results;
    }

    /// <summary>Expects at least the given number of messages, then adds the errors of <see cref="ValidateDatabase"/>.</summary>
    public static IReadOnlyList<ValidationResult> ValidateDbcMinimumMessages(string dbcPath, int minimumMessages = 1)
    {
        var results = new List<ValidationResult>();
        if (!File.Exists(dbcPath))
        {
            results.Add(Fail(StringTable.ValidationDbcMissingPrefix + dbcPath + StringTable.ValidationPeriod));
            return results;
        }

        NetworkDatabase db;
        try
        {
            db = DatabaseLoader.LoadDbcFile(dbcPath, File.ReadAllText(dbcPath));
        }
        catch (Exception ex)
        {
            // Only the file name, not the full path, appears in this and the later rows.
            results.Add(Fail(StringTable.ValidationDbcParseFailedPrefix + Path.GetFileName(dbcPath) + StringTable.ValidationDbcParseFailedSeparator + ex.Message));
            return results;
        }

        // The bound is inclusive: minimum 1 with 1 message passes, and 0 messages fails. A minimum
        // of 0 or less always passes this check.
        if (db.Messages.Count < minimumMessages)
            results.Add(Fail($"{StringTable.ValidationDbcFilePrefix}{Path.GetFileName(dbcPath)}{StringTable.ValidationDbcMinimumMiddle}{minimumMessages}{StringTable.ValidationDbcFoundMiddle}{db.Messages.Count}{StringTable.ValidationExpectedTail}"));
        else
            results.Add(Ok($"{StringTable.ValidationDbcFilePrefix}{Path.GetFileName(dbcPath)}{StringTable.ValidationDbcMessagesMiddle}{db.Messages.Count}{StringTable.ValidationOkMiddle}{db.Signals.Count}{StringTable.ValidationSignalsSuffix}"));

        // Only error rows are appended, so ValidateDatabase's Ok summary is dropped. With zero
        // messages the list holds both this method's minimum Fail and ValidateDatabase's
        // no-messages Fail.
        results.AddRange(ValidateDatabase(db).Where(x => x.IsError));
        return results;
    }

    static void AppendToolchainChecks(List<ValidationResult> results)
    {
        // An unset variable falls back to the default value. The comparison is ordinal and
        // case-sensitive, and the first failing check returns, so at most one row is added here.
        if (!EnvironmentReader.GetVariable(StringTable.ToolchainVariableName, StringTable.ToolchainDefaultValue).Equals(StringTable.ToolchainExpectedValue, StringComparison.Ordinal))
        {
            results.Add(Fail(StringTable.ValidationToolchainMismatch));
            return;
        }

        // The override variable passes only when it is unset or explicitly equal to the default
        // value.
        if (!EnvironmentReader.GetVariable(StringTable.ToolchainOverrideVariableName, StringTable.ToolchainDefaultValue).Equals(StringTable.ToolchainDefaultValue, StringComparison.Ordinal))
        {
            results.Add(Fail(StringTable.ValidationToolchainOverrideSet));
            return;
        }

        results.Add(Ok(StringTable.ValidationToolchainOk));
    }

    static void AppendFileChecks(string path, List<ValidationResult> results)
    {
        NetworkDatabase db;
        int errorCount;
        try
        {
            // Unlike the other loaders, this parser reads the file from the path itself rather
            // than from text passed in.
            db = new NetworkParser().Parse(path);
        }
        catch (Exception ex)
        {
            results.Add(Fail(StringTable.ValidationDemoParseFailedPrefix + ex.Message));
            return;
        }

        // The expected message count is the size of RequiredFileNames, and each name must also
        // match a message below.
        if (db.Messages.Count != DefaultSettings.RequiredFileNames.Count)
            results.Add(Fail($"{StringTable.ValidationDemoMessageCountPrefix}{DefaultSettings.RequiredFileNames.Count}{StringTable.ValidationDemoMessageCountMiddle}{db.Messages.Count}{StringTable.ValidationExpectedTail}"));
        else
            results.Add(Ok($"{StringTable.ValidationDemoOkPrefix}{db.Messages.Count}{StringTable.ValidationMessagesSuffix}"));

        foreach (var name in DefaultSettings.RequiredFileNames)
        {
            // Names are matched case-insensitively, and each missing name adds its own row.
            if (db.Messages.All(m => !m.MessageName.Equals(name, StringComparison.OrdinalIgnoreCase)))
                results.Add(Fail(StringTable.ValidationDemoMissingMessagePrefix + name + StringTable.ValidationPeriod));
        }

        foreach (var id in DefaultSettings.CanIds)
        {
            // Each configured CAN id must appear on at least one message. Extra ids in the file
            // are not reported.
            if (db.Messages.All(m => m.CanId != id))
                results.Add(Fail($"{StringTable.ValidationDemoMissingCanIdPrefix}{id}{StringTable.ValidationExpectedTail}"));
        }

        foreach (var name in DefaultSettings.ExpectedFileNames)
        {
            // ECU names are checked against ExpectedFileNames, case-insensitively, one row per
            // missing name.
            if (db.Ecus.All(e => !e.EcuName.Equals(name, StringComparison.OrdinalIgnoreCase)))
                results.Add(Fail(StringTable.ValidationDemoMissingEcuPrefix + name + StringTable.ValidationPeriod));
        }

        // The threshold is fixed at 10: nine signals fail and ten pass.
        if (db.Signals.Count < 10)
            results.Add(Fail($"{StringTable.ValidationDemoTooFewSignalsPrefix}{db.Signals.Count}{StringTable.ValidationExpectedTail}"));
        else
            results.Add(Ok($"{StringTable.ValidationDemoOkPrefix}{db.Signals.Count}{StringTable.ValidationSignalsSuffix}"));

        // The full qualification is needed because inside this class the simple name
        // DatabaseValidator would bind to this class itself. Only error-level conversion notes are
        // counted.
        errorCount = global::App.Dbc.DatabaseValidator.CollectDatabaseMessages(db).Count(n => n.Level == ConversionMessageLevel.Error);
        if (errorCount > 0)
        {
            results.Add(Fail($"{StringTable.ValidationConversionNotesErrors}{errorCount}{StringTable.ValidationConversionEnding}"));
            // Conversion errors end the method without the clean-conversion Ok row.
            return;
        }

        results.Add(Ok(StringTable.ValidationConversionClean));
    }

    /// <summary>
    /// These two factories are the only places rows are created. IsError is what ThrowOnErrors and
    /// the error filters above rely on.
    /// </summary>
    static ValidationResult Fail(string message) => new() { Message = message, IsError = true };
    static ValidationResult Ok(string message) => new() { Message = message, IsError = false };

    /// <summary>Single check row for logs or UI.</summary>
    internal sealed class ValidationResult
    {
        /// <summary>Human-readable line.</summary>
        public required string Message { get; init; }
        /// <summary>True when this row should be treated as a fatal validation failure.</summary>
        public bool IsError { get; init; }
    }
}
