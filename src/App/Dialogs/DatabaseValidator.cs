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
        var r = new List<ValidationResult>();
        AppendToolchainChecks(r);
        // File checks run only for a non-blank path that exists. Otherwise the result holds only
        // the toolchain lines, and a missing file is not reported.
        if (!string.IsNullOrWhiteSpace(demoDbcPath) && File.Exists(demoDbcPath))
            AppendFileChecks(demoDbcPath, r);
        return r;
    }

    /// <summary>Throws <see cref="InvalidOperationException"/> if any check is an error.</summary>
    public static void ThrowOnErrors(IReadOnlyList<ValidationResult> results)
    {
        // Only the first error is thrown; later errors are not included in the exception message.
        var err = results.FirstOrDefault(x => x.IsError);
        if (err is not null)
            throw new InvalidOperationException(err.Message);
    }

    /// <summary>Structured checks for an in-memory database (e.g. open file without a natural single path).</summary>
    public static IReadOnlyList<ValidationResult> ValidateDatabase(NetworkDatabase db)
    {
        var r = new List<ValidationResult>();
        ArgumentNullException.ThrowIfNull(db);
        // An empty database stops here with one failure, so the duplicate, signal and structural
        // checks never run on it.
        if (db.Messages.Count == 0)
        {
            r.Add(Fail(StringTable.ValidationNoMessages));
            return r;
        }

        // Messages with CanId 0 are left out before grouping, so any number of zero identifiers
        // never counts as a duplicate. Each repeated identifier yields one failure line, however
        // many messages share it.
        foreach (var g in db.Messages.Where(m => m.CanId != 0).GroupBy(m => m.CanId).Where(x => x.Count() > 1))
            r.Add(Fail($"{StringTable.ValidationDuplicateCanIdPrefix}{g.Key}{StringTable.ValidationDuplicateCanIdSuffix}"));

        foreach (var sig in db.Signals)
        {
            if (sig.StartBit < 0 || sig.BitLength <= 0)
                r.Add(Fail(StringTable.ValidationSignalBitLayout + sig.SignalName + StringTable.ValidationSignalBitLayoutSuffix));
            // Signals are tied to messages by name, ignoring case. A signal whose message name
            // matches no message gets its own failure line, separate from the bit-layout check
            // above, so one signal can add two lines.
            if (db.Messages.FirstOrDefault(m => m.MessageName.Equals(sig.MessageName, StringComparison.OrdinalIgnoreCase)) is null)
                r.Add(Fail(StringTable.ValidationSignalBitLayout + sig.SignalName + StringTable.ValidationUnknownMessageSuffix));
        }

        // Only error-level issues from NetworkDatabaseValidator are carried over. Its lower-level
        // issues are dropped and do not block the success line below.
        foreach (var issue in NetworkDatabaseValidator.Validate(db).Where(x => x.IsError))
            r.Add(Fail(issue.Message));

        // The summary success line is added only when no failure was recorded, so a caller sees
        // either a single Ok row or one or more Fail rows, never both.
        if (r.Count == 0)
            r.Add(Ok($"{StringTable.ValidationOkPrefix}{db.Messages.Count}{StringTable.ValidationOkMiddle}{db.Signals.Count}{StringTable.ValidationOkEcusMiddle}{db.Ecus.Count}{StringTable.ValidationOkSuffix}"));
        return r;
    }

    /// <summary>Expects exactly this network, message, one signal, and two ECUs (the same fixed demo topology).</summary>
    public static IReadOnlyList<ValidationResult> ValidateDbcFile(string dbcPath)
    {
        var r = new List<ValidationResult>();
        if (!File.Exists(dbcPath))
        {
            r.Add(Fail(StringTable.ValidationMissingFilePrefix + dbcPath + StringTable.ValidationPeriod));
            return r;
        }

        NetworkDatabase db;
        try
        {
            var text = File.ReadAllText(dbcPath);
            db = DatabaseLoader.LoadXmlDatabase(dbcPath, text);
        }
        catch (Exception ex)
        {
            r.Add(Fail(StringTable.ValidationParseFailedPrefix + ex.Message));
            return r;
        }

        if (!db.Network.NetworkName.Equals(StringTable.ExpectedNetworkName, StringComparison.OrdinalIgnoreCase))
            r.Add(Fail(StringTable.ValidationNetworkNamePrefix + db.Network.NetworkName + StringTable.ValidationPeriod));
        if (db.Messages.Count != 1)
            r.Add(Fail(StringTable.ValidationExpectedOneMessage + db.Messages.Count + StringTable.ValidationExpectedTail));
        else
        {
            var m = db.Messages[0];
            if (!m.MessageName.Equals(StringTable.ExpectedMessageName, StringComparison.OrdinalIgnoreCase))
                r.Add(Fail(StringTable.ValidationMessageNamePrefix + m.MessageName + StringTable.ValidationPeriod));
            // The single message must use identifier 0x100, which is 256 in the failure text
            // because CanId is printed in decimal.
            if (m.CanId != 0x100)
                r.Add(Fail(StringTable.ValidationCanIdMessage + m.CanId + StringTable.ValidationExpectedTail));
        }

        if (db.Signals.Count != 1)
            r.Add(Fail(StringTable.ValidationExpectedOneSignal + db.Signals.Count + StringTable.ValidationExpectedTail));
        else if (!db.Signals[0].SignalName.Equals(StringTable.ExpectedSignalName, StringComparison.OrdinalIgnoreCase))
            r.Add(Fail(StringTable.ValidationSignalNamePrefix + db.Signals[0].SignalName + StringTable.ValidationPeriod));

        if (db.Ecus.Count != 2)
            r.Add(Fail(StringTable.ValidationExpectedTwoEcus + db.Ecus.Count + StringTable.ValidationExpectedTail));

        // The fixed success text is used only when every expected-layout check passed.
        if (r.Count == 0)
            r.Add(Ok("Bundled demo DBC matches the expected layout (1 message, 1 signal, 2 ECUs)."));
        return r;
    }

    /// <summary>Round-trip: parse → <see cref="DatabaseLoader.SerializeDatabase(NetworkDatabase)"/> → parse; structure must match.</summary>
    public static IReadOnlyList<ValidationResult> ValidateRoundTrip(string dbcPath)
    {
        var r = new List<ValidationResult>();
        if (!File.Exists(dbcPath))
        {
            r.Add(Fail(StringTable.ValidationRoundTripMissing + dbcPath + StringTable.ValidationPeriod));
            return r;
        }

        NetworkDatabase first;
        string mSrc;
        NetworkDatabase second;
        // Each stage has its own try block so a failure names the stage that broke: first parse,
        // serialization, or reparse. Later stages never run once an earlier one fails.
        try
        {
            first = DatabaseLoader.LoadDbcFile(dbcPath, File.ReadAllText(dbcPath));
        }
        catch (Exception ex)
        {
            r.Add(Fail(StringTable.ValidationRoundTripStep1 + ex.Message));
            return r;
        }

        try
        {
            mSrc = DatabaseLoader.SerializeDatabase(first);
        }
        catch (Exception ex)
        {
            r.Add(Fail(StringTable.ValidationRoundTripStep2 + ex.Message));
            return r;
        }

        try
        {
            second = DatabaseLoader.LoadXmlDatabase("roundtrip.m", mSrc);
        }
        catch (Exception ex)
        {
            r.Add(Fail(StringTable.ValidationRoundTripStep3 + ex.Message));
            return r;
        }

        // A count mismatch is recorded but does not stop the per-message comparison, so the report
        // lists every lost or changed message as well.
        if (second.Messages.Count != first.Messages.Count)
            r.Add(Fail(StringTable.ValidationRoundTripCount + first.Messages.Count + StringTable.ValidationRoundTripSeparator + second.Messages.Count + StringTable.ValidationExpectedTail));
        foreach (var m in first.Messages)
        {
            // Messages are matched across the round trip by name, ignoring case, and then compared
            // by CanId. A message missing after reload and a changed identifier are reported
            // separately, one line per message.
            var o = second.Messages.FirstOrDefault(x => x.MessageName.Equals(m.MessageName, StringComparison.OrdinalIgnoreCase));
            if (o is null)
                r.Add(Fail(StringTable.ValidationRoundTripLostPrefix + m.MessageName + StringTable.ValidationPeriod));
            else if (o.CanId != m.CanId)
                r.Add(Fail($"{StringTable.ValidationRoundTripIdPrefix}{m.MessageName}{StringTable.ValidationRoundTripIdMiddle}{m.CanId}{StringTable.ValidationRoundTripSeparator}{o.CanId}{StringTable.ValidationExpectedTail}"));
        }

        // Signals are compared only by count and only downward: the reloaded database may hold
        // more signals than the first, but never fewer.
        if (second.Signals.Count < first.Signals.Count)
            r.Add(Fail(StringTable.ValidationRoundTripSignalsPrefix + first.Signals.Count + StringTable.ValidationRoundTripSeparator + second.Signals.Count + StringTable.ValidationExpectedTail));

        if (r.Count == 0)
            r.Add(Ok(StringTable.ValidationRoundTripOkPrefix + second.Messages.Count + StringTable.ValidationRoundTripOkMiddle + second.Signals.Count + StringTable.ValidationSignalsSuffix));
        return r;
    }

    /// <summary>Loads the file and expects it to hold no messages.</summary>
    public static IReadOnlyList<ValidationResult> ValidateMessageCount(string dbcPath)
    {
        var r = new List<ValidationResult>();
        if (!File.Exists(dbcPath))
        {
            r.Add(Fail(StringTable.ValidationMessageCountMissing + dbcPath + StringTable.ValidationPeriod));
            return r;
        }
        try
        {
            var db = DatabaseLoader.LoadXmlDatabase(dbcPath, File.ReadAllText(dbcPath));
            if (db.Messages.Count != 0)
                r.Add(Fail($"{StringTable.ValidationMessageCountUnexpected}{db.Messages.Count}{StringTable.ValidationExpectedTail}"));
            else
                r.Add(Ok(StringTable.ValidationMessageCountOk));
        }
        catch (Exception ex)
        {
            r.Add(Fail(StringTable.ValidationMessageCountFailed + ex.Message));
        }
        return r;
    }

    /// <summary>Passes when the text is not well-formed XML.</summary>
    public static IReadOnlyList<ValidationResult> ValidateXmlSyntax(string text)
    {
        var r = new List<ValidationResult>();
        try
        {
            // The parsed document is thrown away. A successful parse counts as a failure and a
            // thrown exception as a pass, because this check expects the text to be rejected.
            XDocument.Parse(text, LoadOptions.PreserveWhitespace);
            r.Add(Fail(StringTable.ValidationXmlParsed));
        }
        catch (Exception)
        {
            r.Add(Ok(StringTable.ValidationXmlRejected));
        }
        return r;
    }

    /// <summary>Passes when the DBC text is rejected or yields no messages.</summary>
    public static IReadOnlyList<ValidationResult> ValidateDbcText(string dbcText, string label = "Invalid DBC")
    {
        var r = new List<ValidationResult>();
        NetworkDatabase db;
        try
        {
            db = DatabaseLoader.LoadDbcFile(StringTable.DbcTextFileName, dbcText);
        }
        catch (Exception ex)
        {
            // Any exception from loading counts as a pass, since the input is meant to be refused.
            // The label and exception message are joined so the log shows what was rejected and
            // why.
            r.Add(Ok(label + StringTable.ValidationDbcTextRejectedSeparator + ex.Message));
            return r;
        }

        // Text that loads without error still passes when it yields zero messages; only a load
        // that produces one or more messages fails.
        if (db.Messages.Count > 0)
            r.Add(Fail($"{label}{StringTable.ValidationDbcTextAcceptedMiddle}{db.Messages.Count}{StringTable.ValidationMessagesSuffix}"));
        else
            r.Add(Ok(label + StringTable.ValidationDbcTextEmptySuffix));
        return r;
    }

    /// <summary>Expects at least the given number of messages, then adds the errors of <see cref="ValidateDatabase"/>.</summary>
    public static IReadOnlyList<ValidationResult> ValidateDbcMinimumMessages(string dbcPath, int minimumMessages = 1)
    {
        var r = new List<ValidationResult>();
        if (!File.Exists(dbcPath))
        {
            r.Add(Fail(StringTable.ValidationDbcMissingPrefix + dbcPath + StringTable.ValidationPeriod));
            return r;
        }

        NetworkDatabase db;
        IReadOnlyList<ValidationResult> structure;
        try
        {
            db = DatabaseLoader.LoadDbcFile(dbcPath, File.ReadAllText(dbcPath));
        }
        catch (Exception ex)
        {
            r.Add(Fail(StringTable.ValidationDbcParseFailedPrefix + Path.GetFileName(dbcPath) + StringTable.ValidationDbcParseFailedSeparator + ex.Message));
            return r;
        }

        // With minimumMessages of 1, an empty file fails here, and the structural check then adds
        // its no-messages failure as well.
        if (db.Messages.Count < minimumMessages)
            r.Add(Fail($"{StringTable.ValidationDbcFilePrefix}{Path.GetFileName(dbcPath)}{StringTable.ValidationDbcMinimumMiddle}{minimumMessages}{StringTable.ValidationDbcFoundMiddle}{db.Messages.Count}{StringTable.ValidationExpectedTail}"));
        else
            r.Add(Ok($"{StringTable.ValidationDbcFilePrefix}{Path.GetFileName(dbcPath)}{StringTable.ValidationDbcMessagesMiddle}{db.Messages.Count}{StringTable.ValidationOkMiddle}{db.Signals.Count}{StringTable.ValidationSignalsSuffix}"));

        // Only the errors from the structural check are appended; its own success summary is left
        // out because this method already wrote a success or count line above.
        structure = ValidateDatabase(db);
        r.AddRange(structure.Where(x => x.IsError));
        return r;
    }

    static void AppendToolchainChecks(List<ValidationResult> r)
    {
        // An unset toolchain variable reads as the default value, so it fails unless the expected
        // value is the default. The first mismatch ends the toolchain checks, so at most one
        // toolchain line is added.
        if (!EnvironmentReader.GetVariable(StringTable.ToolchainVariableName, StringTable.ToolchainDefaultValue).Equals(StringTable.ToolchainExpectedValue, StringComparison.Ordinal))
        {
            r.Add(Fail(StringTable.ValidationToolchainMismatch));
            return;
        }

        // The override variable must be absent or equal to the default; any other value fails.
        if (!EnvironmentReader.GetVariable(StringTable.ToolchainOverrideVariableName, StringTable.ToolchainDefaultValue).Equals(StringTable.ToolchainDefaultValue, StringComparison.Ordinal))
        {
            r.Add(Fail(StringTable.ValidationToolchainOverrideSet));
            return;
        }

        r.Add(Ok(StringTable.ValidationToolchainOk));
    }

    static void AppendFileChecks(string path, List<ValidationResult> r)
    {
        var parser = new NetworkParser();
        NetworkDatabase db;
        int errors;
        try
        {
            db = parser.Parse(path);
        }
        catch (Exception ex)
        {
            r.Add(Fail(StringTable.ValidationDemoParseFailedPrefix + ex.Message));
            return;
        }

        // The expected message count is taken from the length of RequiredFileNames, so changing
        // that list changes both this count and the names checked below.
        if (db.Messages.Count != DefaultSettings.RequiredFileNames.Count)
            r.Add(Fail($"{StringTable.ValidationDemoMessageCountPrefix}{DefaultSettings.RequiredFileNames.Count}{StringTable.ValidationDemoMessageCountMiddle}{db.Messages.Count}{StringTable.ValidationExpectedTail}"));
        else
            r.Add(Ok($"{StringTable.ValidationDemoOkPrefix}{db.Messages.Count}{StringTable.ValidationMessagesSuffix}"));

        foreach (var name in DefaultSettings.RequiredFileNames)
        {
            // Each required name missing from the messages adds its own failure; names are
            // compared ignoring case.
            if (db.Messages.All(m => !m.MessageName.Equals(name, StringComparison.OrdinalIgnoreCase)))
                r.Add(Fail(StringTable.ValidationDemoMissingMessagePrefix + name + StringTable.ValidationPeriod));
        }

        foreach (var id in DefaultSettings.CanIds)
        {
            if (db.Messages.All(m => m.CanId != id))
                r.Add(Fail($"{StringTable.ValidationDemoMissingCanIdPrefix}{id}{StringTable.ValidationExpectedTail}"));
        }

        foreach (var name in DefaultSettings.ExpectedFileNames)
        {
            if (db.Ecus.All(e => !e.EcuName.Equals(name, StringComparison.OrdinalIgnoreCase)))
                r.Add(Fail(StringTable.ValidationDemoMissingEcuPrefix + name + StringTable.ValidationPeriod));
        }

        // At least 10 signals are required; exactly 10 passes.
        if (db.Signals.Count < 10)
            r.Add(Fail($"{StringTable.ValidationDemoTooFewSignalsPrefix}{db.Signals.Count}{StringTable.ValidationExpectedTail}"));
        else
            r.Add(Ok($"{StringTable.ValidationDemoOkPrefix}{db.Signals.Count}{StringTable.ValidationSignalsSuffix}"));

        // The fully qualified name is needed because this class shares its simple name with the
        // one in App.Dbc; without the global:: prefix the call would bind to this class itself.
        // Only notes at Error level count toward the failure, so warnings and lower levels never
        // fail this step.
        errors = global::App.Dbc.DatabaseValidator.CollectDatabaseMessages(db).Count(n => n.Level == ConversionMessageLevel.Error);
        if (errors > 0)
        {
            r.Add(Fail($"{StringTable.ValidationConversionNotesErrors}{errors}{StringTable.ValidationConversionEnding}"));
            return;
        }

        r.Add(Ok(StringTable.ValidationConversionClean));
    }

    static ValidationResult Fail(string m) => new() { Message = m, IsError = true };
    static ValidationResult Ok(string m) => new() { Message = m, IsError = false };

    /// <summary>Single check row for logs or UI.</summary>
    internal sealed class ValidationResult
    {
        /// <summary>Human-readable line.</summary>
        public required string Message { get; init; }
        /// <summary>True when this row should be treated as a fatal validation failure.</summary>
        public bool IsError { get; init; }
    }
}
