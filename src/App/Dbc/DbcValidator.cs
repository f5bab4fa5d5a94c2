/*
 * Checks DBC text and returns an ordered list of results, each marked as an error or not.
 * ValidateDatabase stops early, with a single error, on blank text, a loader exception or a parsed
 * database with no messages. Otherwise it adds results from raw-text substring checks, per-line
 * pattern checks, signal ownership, per-message ID checks and error-level messages from
 * DatabaseValidator. A count summary is appended only when none of those results is an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using App.Localization;
using Configuration;
using PrivoTro.Models;

namespace App.Dbc;

internal static class DbcValidator
{
    /// <summary>
    /// Built once and shared by every call, so the pattern is compiled a single time rather than
    /// per validation.
    /// </summary>
    private static readonly Regex LinePattern = new(
        StringTable.goj(),
        RegexOptions.Compiled
    );

    /// <summary>
    /// Warnings and info notes both carry IsError false, so neither of them stops the final
    /// summary.
    /// </summary>
    internal sealed class ValidationResult
    {
        public required string Message { get; init; }

        public bool IsError { get; init; }
    }

    /// <summary>
    /// Validates DBC UTF-8 text: parses it with <see cref="DatabaseLoader.LoadDbcFile"/>, runs the
    /// checks and returns the list of notes and errors.
    /// </summary>
    /// <param name="dbcUtf8Text">The DBC text.</param>
    /// <param name="labelPrefix">Prefix for the output messages; "Exported DBC" by default.</param>
    public static IReadOnlyList<ValidationResult> ValidateDatabase(string dbcUtf8Text, string labelPrefix = "Exported DBC")
    {
        // Results appear in the order the checks run.
        List<ValidationResult> issues = new();

        // Null, empty or whitespace-only text is rejected before the loader is called.
        if (string.IsNullOrWhiteSpace(dbcUtf8Text))
        {
            issues.Add(CreateError(labelPrefix + StringTable.hfz()));
            return issues;
        }

        NetworkDatabase database;
        try
        {
            // Any loader exception becomes one error that carries the exception text. No later
            // check runs, because there is no parsed database to check.
            database = DatabaseLoader.LoadDbcFile(StringTable.hga(), dbcUtf8Text);
        }
        catch (Exception parseException)
        {
            issues.Add(CreateError(labelPrefix + StringTable.hgb() + parseException.Message));
            return issues;
        }

        if (database.Messages.Count == 0)
        {
            issues.Add(CreateError(labelPrefix + StringTable.hgc()));
            return issues;
        }

        // These three checks search the raw text with ordinal, case-sensitive matching, not the
        // parsed model. The first two add errors and the third adds only a warning.
        if (!dbcUtf8Text.Contains(StringTable.hgd(), StringComparison.Ordinal))
        {
            issues.Add(CreateError(labelPrefix + StringTable.hge()));
        }

        if (!dbcUtf8Text.Contains(StringTable.gmu(), StringComparison.Ordinal))
        {
            issues.Add(CreateError(labelPrefix + StringTable.hgf()));
        }

        if (!dbcUtf8Text.Contains(StringTable.heu(), StringComparison.Ordinal))
        {
            issues.Add(CreateWarning(labelPrefix + StringTable.hgg()));
        }

        foreach (var rawLine in DatabaseReader.SplitLines(dbcUtf8Text))
        {
            var trimmed = rawLine.Trim();
            // Only lines starting with this prefix are checked against LinePattern; all other
            // lines are skipped.
            if (!trimmed.StartsWith(StringTable.hgh(), StringComparison.Ordinal))
            {
                continue;
            }

            if (LinePattern.IsMatch(trimmed))
            {
                continue;
            }

            // The trimmed offending line is embedded in the message, so each failing line adds its
            // own error.
            issues.Add(CreateError(labelPrefix + StringTable.hgi() + trimmed + StringTable.edp()));
        }

        foreach (var signalModel in database.Signals)
        {
            // Message names are compared without case, so a signal naming "engine" is owned by a
            // message "ENGINE". The search scans every message for each signal.
            var ownedByMessage = database.Messages.Any(messageModel =>
                messageModel.MessageName.Equals(signalModel.MessageName, StringComparison.OrdinalIgnoreCase));
            if (!ownedByMessage)
            {
                issues.Add(CreateError(labelPrefix + StringTable.hgj() + signalModel.SignalName + StringTable.hgk() + signalModel.MessageName + StringTable.dsh()));
            }
        }

        foreach (var messageModel in database.Messages)
        {
            if (messageModel.FrameFormat.Equals(StringTable.gmw(), StringComparison.OrdinalIgnoreCase))
            {
                uint? rawDbcMessageId = messageModel.DbcRawMessageId;
                // Warns only when there is no raw ID and CanId is at most 0x7FF (2047). For
                // example, CanId 0x100 warns, and 0x800 does not.
                if (!rawDbcMessageId.HasValue && messageModel.CanId <= 0x7FFu)
                {
                    issues.Add(CreateWarning(StringTable.foa() + messageModel.MessageName + StringTable.hgl()));
                }
            }

            if (messageModel.FrameFormat.Equals(StringTable.gmw(), StringComparison.OrdinalIgnoreCase))
            {
                uint? rawDbcMessageId = messageModel.DbcRawMessageId;
                if (rawDbcMessageId.HasValue)
                {
                    var rawMessageId = rawDbcMessageId.GetValueOrDefault();
                    // Only raw IDs with bit 31 clear fail. 0x80000123 passes, while 0x123 fails
                    // and prints in decimal as 291.
                    if (rawMessageId < 0x80000000u)
                    {
                        issues.Add(CreateError(StringTable.foa() + messageModel.MessageName + StringTable.hgm() + rawMessageId + StringTable.hgn()));
                    }
                }
            }
        }

        // Only Error-level messages are forwarded, and other levels are dropped.
        foreach (var conversionMessage in DatabaseValidator.CollectDatabaseMessages(database))
        {
            if (conversionMessage.Level == ConversionMessageLevel.Error)
            {
                issues.Add(CreateError(labelPrefix + StringTable.CachedText722() + conversionMessage.Text));
            }
        }

        // True for an empty list or a list of warnings only, so the counts are added in those
        // cases.
        if (issues.All(candidate => !candidate.IsError))
        {
            issues.Add(CreateInfo(labelPrefix + StringTable.hgo() + database.Messages.Count + StringTable.fkt() + database.Signals.Count + StringTable.fku() + database.Ecus.Count + StringTable.fkv()));
        }

        return issues;
    }

    private static ValidationResult CreateInfo(string message)
    {
        return new ValidationResult { Message = message, IsError = false };
    }

    private static ValidationResult CreateWarning(string message)
    {
        return new ValidationResult { Message = message, IsError = false };
    }

    private static ValidationResult CreateError(string message)
    {
        return new ValidationResult { Message = message, IsError = true };
    }
}
