/*
 * Checks a DcmConfig for errors and warnings without stopping at the first problem. Validate runs
 * the top-level checks inline, then hands off to helpers for services, DID and RID naming,
 * security levels and cross-service requirements. Every helper writes into one shared
 * ConfigValidationBuilder, and Validate returns builder.Build() at the end, so the order of the
 * calls only sets the order of the messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivoTro.Models.Common;

namespace PrivoTro.Models.Dcm
{
    public sealed class DcmConfigValidator
    {
        /// <summary>
        /// Problems are recorded, not thrown; only a null config throws. An empty Services list
        /// fails the first check, because Any returns false on an empty sequence.
        /// </summary>
        public ConfigValidation Validate(DcmConfig config)
        {
            ArgumentNullException.ThrowIfNull(config);
            var builder = new ConfigValidationBuilder();
            if (!config.Services.Any(x => x.Enabled))
            {
                builder.AddError("No Services", "At least one service must be enabled.");
            }

            // The three timing checks run independently. Non-positive P2 and P2* values are each
            // reported and still reach the comparison below.
            if (config.S3TimeoutMs <= 0)
            {
                builder.AddError("Invalid Logic", "S3 Timeout must be positive.");
            }

            if (config.P2ServerMaxMs <= 0)
            {
                builder.AddError("Invalid Logic", "P2 Server Max must be positive.");
            }

            if (config.P2StarServerMaxMs <= 0)
            {
                builder.AddError("Invalid Logic", "P2* Server Max must be positive.");
            }

            // This is a warning only. For example, P2ServerMaxMs = 50 and P2StarServerMaxMs = 20
            // gives 20 < 50, so the config is flagged but still valid.
            if (config.P2StarServerMaxMs < config.P2ServerMaxMs)
            {
                builder.AddWarning("Invalid Logic", "P2* Server Max is usually >= P2 Server Max.");
            }

            foreach (DcmDid did in config.Dids)
            {
                var len = did.Length;
                // DID lengths must be in 1..255, so zero is rejected, unlike RID lengths. Length
                // 256 or 0 gives an error.
                if (len <= 0 || len > 255)
                {
                    // A blank or whitespace Name falls back to the raw Id, so the message always
                    // identifies the entry somehow.
                    var label = string.IsNullOrWhiteSpace(did.Name) ? did.Id : did.Name.Trim();
                    builder.AddError("DID Length Invalid", "DID " + label + ": length must be 1..255.");
                }
            }

            foreach (DcmRid rid in config.Rids)
            {
                var label = string.IsNullOrWhiteSpace(rid.Name) ? rid.Id : rid.Name.Trim();
                var reqLen = rid.RequestDataLength;
                // RID request and response lengths may be zero, and they are capped at 65535. Each
                // direction is checked and reported on its own.
                if (reqLen < 0 || reqLen > 65535)
                    builder.AddError("RID Request Length Invalid", "RID " + label + ": request length must be 0..65535.");
                var resLen = rid.ResponseDataLength;
                if (resLen < 0 || resLen > 65535)
                    builder.AddError("RID Response Length Invalid", "RID " + label + ": response length must be 0..65535.");
            }

            ValidateServices(config, builder);
            // DIDs and RIDs are passed as tuples so one routine can check both. Each collection
            // gets its own name and identifier sets, so a DID and a RID with the same identifier
            // do not collide.
            ValidateNumericNames(
                config.Dids.Select(x => (x.Name, x.Id, "DID", x.ReadEnabled || x.WriteEnabled, "Both Read and Write candidate data are disabled.")),
                "DID",
                builder);
            ValidateNumericNames(
                config.Rids.Select(x => (x.Name, x.Id, "RID", x.StartEnabled || x.StopEnabled || x.RequestResultsEnabled, "Start, Stop and Request Results candidate data are disabled.")),
                "RID",
                builder);
            ValidateSecurityLevels(config, builder);
            ValidateServiceRequirements(config, builder);
            return builder.Build();
        }

        /// <summary>
        /// Checks each service on its own (SID uniqueness, sessions, security level,
        /// sub-functions), then checks one rule across services for the programming session.
        /// </summary>
        private static void ValidateServices(DcmConfig config, ConfigValidationBuilder builder)
        {
            var seen = new HashSet<byte>();
            foreach (DcmService service in config.Services)
            {
                // HashSet.Add returns false for a SID already seen. The first occurrence passes,
                // and each later repeat adds one error.
                if (!seen.Add(service.Sid))
                {
                    builder.AddError(
                        "Duplicate Service",
                        $"Duplicate service SID 0x{service.Sid:X2} ({service.Name})");
                }

                // Only enabled services must be allowed in at least one of the three sessions. A
                // disabled service with no sessions is not reported.
                if (service.Enabled &&
                    !service.AllowedInDefault &&
                    !service.AllowedInProgramming &&
                    !service.AllowedInExtended)
                {
                    builder.AddError(
                        "Session Not Allowed",
                        $"Service {service.Name} (0x{service.Sid:X2}) is enabled but allowed in no session.");
                }

                // Zero means no security requirement, so it skips the lookup below. A negative
                // level is an error. A positive level that matches no configured
                // SecurityLevel.Level is only a warning.
                if (service.MinSecurityLevel < 0)
                {
                    builder.AddError(
                        "Invalid Security Level",
                        $"Service {service.Name} (0x{service.Sid:X2}) requires an invalid security level.");
                }
                else if (service.MinSecurityLevel > 0 &&
                         !config.SecurityLevels.Any(x => x.Level == service.MinSecurityLevel))
                {
                    builder.AddWarning(
                        "Invalid Security Level",
                        $"Service {service.Name} requires level {service.MinSecurityLevel}, but that SecurityLevel is not configured.");
                }

                // An empty sub-function list does not warn. Only a non-empty list with every entry
                // disabled does.
                if (service.Enabled && service.SubFunctions.Count > 0 &&
                    !service.SubFunctions.Any(x => x.Enabled))
                {
                    builder.AddWarning(
                        "Sub-functions",
                        $"Service {service.Name} has sub-functions defined, but all are disabled.");
                }

                // The set is rebuilt for each service, so sub-function IDs only need to be unique
                // within their service.
                var seenSubIds = new HashSet<byte>();
                // Where runs lazily during the foreach, and Add returns false for each repeat. For
                // example, IDs 01, 02, 01, 01 produce two duplicate errors, both for 0x01.
                foreach (DcmSubFunction sub in service.SubFunctions.Where(x => !seenSubIds.Add(x.Id)))
                {
                    builder.AddError(
                        "Sub-functions",
                        $"Service {service.Name} (0x{service.Sid:X2}) has duplicate sub-function 0x{sub.Id:X2} ({sub.Name})");
                }
            }

            if (config.ProgrammingSessionEnabled)
            {
                // The warning needs service 0x10 to be present and disabled. If 0x10 is missing
                // from Services, nothing is reported. When SIDs are duplicated, FirstOrDefault
                // checks only the first match.
                DcmService? diagSession = config.Services.FirstOrDefault(x => x.Sid == 0x10);
                if (diagSession is not null && !diagSession.Enabled)
                {
                    builder.AddWarning(
                        "Session Services Unavailable",
                        "ECU has a Programming Session enabled but Service 0x10 (DiagnosticSessionControl) is disabled.");
                }
            }
        }

        /// <summary>
        /// Checks names and hex identifiers for one collection. The collection argument is the
        /// prefix for every category and message, such as "DID Name" or "RID Identifier".
        /// </summary>
        private static void ValidateNumericNames(
            IEnumerable<(string Name, string Id, string label, bool providesData, string inactiveReason)> items,
            string collection,
            ConfigValidationBuilder builder)
        {
            // Names are trimmed and compared case-insensitively, so "Vin" and " vin " count as
            // duplicates.
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var identifiers = new HashSet<uint>();
            foreach (var item in items)
            {
                // Blank names all collapse to "<empty>". Two unnamed entries therefore each get a
                // missing-name error, and the second also gets a duplicate-name error.
                var name = string.IsNullOrWhiteSpace(item.Name) ? "<empty>" : item.Name.Trim();
                if (string.IsNullOrWhiteSpace(item.Name))
                {
                    builder.AddError(collection + " Name", "A " + collection + " entry has no Name.");
                }
                else if (!ConfigNaming.IsValidIdentifier(item.Name.Trim()))
                {
                    builder.AddWarning(collection + " Name", collection + " '" + name + "' should be a stable C# identifier-like name.");
                }
                if (!names.Add(name))
                {
                    builder.AddError(
                        collection + " Name",
                        "Duplicate " + collection + " name '" + name + "'.");
                }

                // If the identifier does not parse, the range and duplicate checks are skipped for
                // that entry, so it cannot cause a duplicate error later.
                if (!HexParse.TryParseHex(item.Id, out var id))
                {
                    builder.AddError(
                        collection + " Identifier",
                        collection + " '" + name + "' has identifier '" + item.Id + "'.");
                }
                else
                {
                    // An identifier over 0xFFFF is reported but still added to the identifier set
                    // below. A later entry reusing that value is therefore also reported as a
                    // duplicate.
                    if (id > 0xFFFF)
                    {
                        builder.AddError(
                            collection + " Identifier",
                            collection + " '" + name + "' uses 0x" + id.ToString("X", System.Globalization.CultureInfo.InvariantCulture) + ", but service 0x22/0x23/0x2E identifiers are 16-bit.");
                    }

                    if (!identifiers.Add(id))
                    {
                        builder.AddError(
                            collection + " Identifier",
                            "Duplicate " + collection + " identifier 0x" + id.ToString("X", System.Globalization.CultureInfo.InvariantCulture) + " used again by '" + name + "'.");
                    }
                }

                // Inactive entries are a warning, not an error. The reason text comes from the
                // tuple built in Validate.
                if (!item.providesData)
                {
                    builder.AddWarning(collection + " Data Disabled", collection + " '" + name + "' is inactive (" + item.inactiveReason + ")");
                }
            }
        }

        /// <summary>
        /// Checks each SecurityLevel's name, level number, seed and key sizes, attempt limit and
        /// delay. Names follow the same trim, case-insensitive and "&lt;empty&gt;" rules as DID and
        /// RID names.
        /// </summary>
        private static void ValidateSecurityLevels(DcmConfig config, ConfigValidationBuilder builder)
        {
            var levels = new HashSet<int>();
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (DcmSecurityLevel level in config.SecurityLevels)
            {
                var name = string.IsNullOrWhiteSpace(level.Name) ? "<empty>" : level.Name.Trim();
                if (string.IsNullOrWhiteSpace(level.Name))
                {
                    builder.AddError("Security Level Name", "SecurityLevel has no Name.");
                }
                else if (!ConfigNaming.IsValidIdentifier(level.Name.Trim()))
                {
                    builder.AddWarning("Security Level Name", "SecurityLevel '" + name + "' should be a stable C# identifier-like name.");
                }
                if (!names.Add(name))
                {
                    builder.AddError(
                        "Security Level Name",
                        $"Duplicate SecurityLevel name '{name}'.");
                }

                // Values outside 1..127 stop here, so they skip the even-value warning and are
                // never added to the levels set. Two entries that are both 0 give two range errors
                // but no duplicate error.
                if (level.Level <= 0 || level.Level > 127)
                {
                    builder.AddError(
                        "Security Level",
                        $"SecurityLevel '{name}' must use an odd value between 1 and 127.");
                }
                else
                {
                    // Even values are allowed with a warning. For example, Level 2 warns, while
                    // Level 3 passes silently.
                    if (level.Level % 2 == 0)
                    {
                        builder.AddWarning(
                            "Security Level",
                            $"SecurityLevel '{name}' uses an even request-seed identifier.");
                    }

                    // Only in-range levels are tracked, so duplicates are detected only among
                    // values 1..127.
                    if (!levels.Add(level.Level))
                    {
                        builder.AddError(
                            "Security Level",
                            $"Duplicate security level {level.Level} used again by '{name}'.");
                    }
                }

                var seed = level.SeedSize;
                // Seed and key sizes are each limited to 1..32 and checked separately. A size of 0
                // or 33 is an error.
                if (seed <= 0 || seed > 32)
                {
                    builder.AddError(
                        "Seed Size Invalid",
                        $"SecurityLevel '{name}' uses an invalid seed size.");
                }

                var key = level.KeySize;
                if (key <= 0 || key > 32)
                {
                    builder.AddError(
                        "Key Size Invalid",
                        $"SecurityLevel '{name}' uses an invalid key size.");
                }

                if (level.MaxAttempts <= 0)
                {
                    builder.AddError(
                        "Security Attempts Invalid",
                        $"SecurityLevel '{name}' requires a positive failed-attempt limit.");
                }

                // A delay of zero is accepted. Only negative values fail, while MaxAttempts must
                // be at least 1.
                if (level.DelayMs < 0)
                {
                    builder.AddError(
                        "Security Delay Invalid",
                        $"SecurityLevel '{name}' requires a non-negative delay.");
                }
            }
        }

        /// <summary>
        /// Warns when configured data relies on a service that is present but disabled. A service
        /// missing from the list raises nothing here, and only the first entry with a given SID is
        /// checked.
        /// </summary>
        private static void ValidateServiceRequirements(DcmConfig config, ConfigValidationBuilder builder)
        {
            DcmService? securityService = config.Services.FirstOrDefault(x => x.Sid == 0x27);
            if (config.SecurityLevels.Count > 0 && securityService is not null && !securityService.Enabled)
            {
                builder.AddWarning(
                    "Seed And Key Unavailable",
                    "SecurityLevels are configured while service 0x27 is disabled.");
            }

            // The write and read checks fire once each, however many DIDs have the flag set.
            if (config.Dids.Any(x => x.WriteEnabled))
            {
                var writeService = config.Services.FirstOrDefault(x => x.Sid == 0x2E);
                if (writeService is not null && !writeService.Enabled)
                {
                    builder.AddWarning(
                        "DID",
                        "At least one DID has write enabled while service 0x2E is disabled.");
                }
            }

            if (config.Dids.Any(x => x.ReadEnabled))
            {
                var readService = config.Services.FirstOrDefault(x => x.Sid == 0x22);
                if (readService is not null && !readService.Enabled)
                {
                    builder.AddWarning(
                        "DID",
                        "At least one DID has read enabled while service 0x22 is disabled.");
                }
            }

            // Any configured RID triggers this check, whether or not its start, stop or results
            // flags are enabled.
            if (config.Rids.Count > 0)
            {
                var ridService = config.Services.FirstOrDefault(x => x.Sid == 0x31);
                if (ridService is not null && !ridService.Enabled)
                {
                    builder.AddWarning(
                        "RID",
                        "At least one RID is configured while service 0x31 is disabled.");
                }
            }
        }
    }
}
