/*
 * Builds a canonical JSON string from a network database and compares it with a fingerprint stored
 * in the archive to decide whether the model really changed. ToJson clears the DBC and ARXML
 * preservation data, drops four mapping keys, and sorts the mapping entries, ECUs, messages and
 * signals case-insensitively, so a different ordering alone yields the same string.
 * IsSemanticallyModified compares that string with the stored fingerprint, or falls back to the
 * archive's flag when none is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using App.Localization;
using PrivoTro.Conversion;
using PrivoTro.Models;

namespace App.Dbc
{
    /// <summary>
    /// Detects whether the user has performed a meaningful modification of the
    /// network database (versus mere format conversion), by comparing a canonical
    /// JSON fingerprint with the baseline stored in the archive.
    /// </summary>
    internal static class NetworkDatabaseJson
    {
        /// <summary>
        /// Matching ignores case, so a mapping key differing from one of these four only in letter
        /// case is also dropped.
        /// </summary>
        private static readonly HashSet<string> ExcludedMappingKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            StringTable.gkc(),
            StringTable.gkd(),
            StringTable.gor(),
            StringTable.gos(),
        };

        public static string ToJson(NetworkDatabase database)
        {
            NetworkDatabaseSnapshot snapshot = NetworkDatabaseSnapshot.FromDatabase(database);
            // Preservation data is kept out of the fingerprint so that it alone never marks the
            // model as modified.
            snapshot.DbcPreservation = null;
            snapshot.ArxmlPreservation = null;
            // ToDictionary throws if two remaining keys differ only in case, because the new
            // dictionary ignores case.
            snapshot.MappingParameters = snapshot.MappingParameters
                .Where(r => !ExcludedMappingKeys.Contains(r.Key))
                .OrderBy(r => r.Key, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(r => r.Key, r => r.Value, StringComparer.OrdinalIgnoreCase);
            snapshot.Ecus = snapshot.Ecus.OrderBy(r => r.EcuName, StringComparer.OrdinalIgnoreCase).ToList();
            // Messages sharing a name are ordered by CanId, so ids 0x200 and 0x100 under one name
            // come out 0x100 first.
            snapshot.Messages = snapshot.Messages.OrderBy(r => r.MessageName, StringComparer.OrdinalIgnoreCase).ThenBy(r => r.CanId).ToList();
            snapshot.Signals = snapshot.Signals.OrderBy(r => r.MessageName, StringComparer.OrdinalIgnoreCase)
                .ThenBy(r => r.SignalName, StringComparer.OrdinalIgnoreCase).ToList();
            return JsonSerializer.Serialize(snapshot, SerializerOptions);
        }

        private static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions
        {
            WriteIndented = false,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        };

        /// <summary>
        /// Returns true when the database's current canonical JSON differs from the archive's
        /// baseline.
        /// </summary>
        public static bool IsSemanticallyModified(NetworkDatabase database, NetworkArchive archive)
        {
            if (string.IsNullOrEmpty(archive.InitialSemanticFingerprint))
            {
                // With no baseline stored, the archive's own modified flag is the answer.
                return archive.SemanticModelModified;
            }

            // The comparison is ordinal, so a difference in case inside any serialized value also
            // counts as a modification.
            return !string.Equals(ToJson(database), archive.InitialSemanticFingerprint, StringComparison.Ordinal);
        }
    }
}
