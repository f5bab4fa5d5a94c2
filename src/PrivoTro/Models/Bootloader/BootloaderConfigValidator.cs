/*
 * Checks a bootloader configuration against its target profile and fixed limits, and produces a
 * list of findings graded error, warning or hint. Each finding carries a field label and a message
 * assembled from localized string table pieces. Validate is the only public entry point: it reads
 * the profile once, runs the check groups in a fixed order, and wraps the shared findings list in
 * the result. Each group appends to that list through the three Add helpers and does not stop the
 * groups after it. Some groups return early, either to avoid repeating a problem already reported
 * or to avoid a modulo by a zero block size. Findings therefore appear in the order the checks
 * run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Localization;

namespace PrivoTro.Models.Bootloader
{
    /// <summary>
    /// Validates a <see cref="BootloaderConfig"/> and collects errors, warnings and hints per field.
    /// </summary>
    public sealed class BootloaderConfigValidator
    {
        /// <summary>Standard CAN baudrate list in bps.</summary>
        private static readonly uint[] StandardBaudrates = { 125000, 250000, 500000, 1000000 };

        /// <summary>Maximum 11-bit standard CAN ID.</summary>
        public const uint StandardCanIdMax = 0x7FF;

        /// <summary>Maximum 29-bit extended CAN ID.</summary>
        public const uint ExtendedCanIdMax = 0x1FFFFFFF;

        /// <summary>The classic CAN maximum baudrate; higher rates require CAN FD.</summary>
        public const uint ClassicCanMaxBaud = 1_000_000;

        /// <summary>The maximum classic ISO-TP length in bytes.</summary>
        public const uint IsoTpClassicLengthMax = 4095;

        /// <summary>Validates <paramref name="config"/>.</summary>
        public BootloaderConfigValidation Validate(BootloaderConfig config)
        {
            // A null config throws here, before any finding is collected; every check below can
            // then read config members directly.
            ArgumentNullException.ThrowIfNull(config, StringTable.CachedText217());
            var findings = new List<BootloaderValidationFinding>();
            // The profile is read once and passed to the groups that compare against hardware
            // limits; later groups judge the config on its own.
            BootloaderTargetProfile profile = config.Profile;

            // The call order fixes the order of findings in the result. Groups run even after
            // earlier errors, so one bad value can yield findings from several groups (a zero
            // write block size is reported by ValidateFlashConsistency and also silences the
            // modulo checks elsewhere).
            ValidateVersion(config, findings);
            ValidateFlash(config, profile, findings);
            ValidateFlashConsistency(config, profile, findings);
            ValidateUds(config, profile, findings);
            ValidateIsoTp(config, findings);
            ValidateTransferBlock(config, findings);
            ValidateChecksum(config, findings);
            ValidateTimeouts(config, findings);
            ValidateRoutinesAndData(config, findings);
            ValidateSecurity(config, findings);
            ValidateDataIdentifiers(config, findings);
            ValidateRoutines(config, findings);
            // Watchdog, rollback and target-profile checks only add hints, so they can never turn
            // a valid configuration into an invalid one.
            ValidateHardwareWatchdogAndRollback(config, findings);
            ValidateTargetProfile(profile, findings);

            // The same list instance that every group appended to is handed to the result.
            return new BootloaderConfigValidation(findings);
        }

        // --- Metadata ---------------------------------------------------------------------------

        private static void ValidateVersion(BootloaderConfig config, List<BootloaderValidationFinding> findings)
        {
            // A missing or whitespace-only version is an error, and the return skips the format
            // warning so only one finding is produced for this field.
            if (string.IsNullOrWhiteSpace(config.BootloaderVersion))
            {
                AddError(findings, StringTable.CachedText811(), StringTable.CachedText812());
                return;
            }

            // Three decimal dot-separated sections.
            string[] sections = config.BootloaderVersion.Split('.').Select(item => item.Trim()).ToArray();
            // Sections are trimmed first, so " 1 . 2 . 3" passes while "1..3" fails because the
            // empty middle section does not parse as an unsigned integer.
            bool allIntegers = sections.All(static s => uint.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out _));
            if (sections.Length != 3 || !allIntegers)
            {
                AddWarning(
                    findings,
                    StringTable.CachedText811(),
                    StringTable.CachedText813() + config.BootloaderVersion + StringTable.CachedText814());
            }
        }

        // --- FLASH -------------------------------------------------------------------------------

        private static void ValidateFlash(BootloaderConfig config, BootloaderTargetProfile profile, List<BootloaderValidationFinding> findings)
        {
            // Zero sizes are reported but do not return, so the address checks below still run and
            // can add their own findings.
            if (config.BootloaderSize == 0)
            {
                AddError(findings, StringTable.CachedText815(), StringTable.CachedText816());
            }

            if (config.ApplicationSize == 0)
            {
                AddError(findings, StringTable.CachedText817(), StringTable.CachedText818());
            }

            // Addresses are widened to ulong, so the base-plus-size sums cannot wrap. Example:
            // base 0x08000000 with total 0x100000 gives flashEnd 0x08100000.
            ulong flashBase = profile.FlashBaseAddress;
            ulong flashEnd = flashBase + profile.FlashTotalSize;
            ulong appStart = config.ApplicationStartAddress;
            ulong appEnd = appStart + config.ApplicationSize;
            // The bootloader is taken to start at the flash base, so its end is base plus its
            // size. Example: base 0x08000000 and size 0x8000 give 0x08008000.
            ulong bootloaderEnd = flashBase + config.BootloaderSize;

            // A bootloader larger than the whole flash is an error independent of where the
            // application sits.
            if (config.BootloaderSize > profile.FlashTotalSize)
            {
                AddError(
                    findings,
                    StringTable.CachedText815(),
                    StringTable.CachedText819() + config.BootloaderSize.ToString(StringTable.CachedText534()) + StringTable.CachedText340() +
                    profile.DisplayName + StringTable.CachedText306() + StringTable.CachedText820() +
                    profile.FlashTotalSize.ToString(StringTable.CachedText534()) + StringTable.CachedText450());
            }

            // The start address must lie in [flashBase, flashEnd). Below the base and at or past
            // the end are separate errors with different messages; the else keeps them exclusive.
            if (appStart < flashBase)
            {
                AddError(
                    findings,
                    StringTable.CachedText821(),
                    StringTable.CachedText822() + appStart.ToString(StringTable.CachedText823()) + StringTable.CachedText824() +
                    profile.DisplayName + StringTable.CachedText825() + flashBase.ToString(StringTable.CachedText823()) + StringTable.CachedText237());
            }
            else if (appStart >= flashEnd)
            {
                AddError(
                    findings,
                    StringTable.CachedText821(),
                    StringTable.CachedText822() + appStart.ToString(StringTable.CachedText823()) + StringTable.CachedText826() +
                    flashEnd.ToString(StringTable.CachedText823()) + StringTable.CachedText450());
            }

            // This is skipped for a zero application size, which was already reported above.
            // Example: flashEnd 0x100000, start 0xF0000, size 0x20000 gives appEnd 0x110000, and
            // the message reports the 0x10000 excess.
            if (config.ApplicationSize != 0 && appEnd > flashEnd)
            {
                AddError(
                    findings,
                    StringTable.CachedText817(),
                    StringTable.CachedText827() + appEnd.ToString(StringTable.CachedText534()) + StringTable.CachedText828() +
                    (appEnd - flashEnd).ToString(StringTable.CachedText534()) + StringTable.CachedText829() + profile.DisplayName +
                    StringTable.CachedText830() + flashEnd.ToString(StringTable.CachedText534()) + StringTable.CachedText450());
            }

            // The lower bound limits the overlap error to starts inside flash, so a start below
            // the base is reported only once, by the range check above. Example with bootloaderEnd
            // 0x08008000: a start of 0x08004000 is an error, while exactly 0x08008000 falls
            // through to the hint.
            if (appStart < bootloaderEnd && appStart >= flashBase)
            {
                AddError(
                    findings,
                    StringTable.CachedText821(),
                    StringTable.CachedText822() + appStart.ToString(StringTable.CachedText823()) + StringTable.CachedText831() +
                    StringTable.CachedText832() + flashBase.ToString(StringTable.CachedText823()) + StringTable.CachedText833() +
                    bootloaderEnd.ToString(StringTable.CachedText823()) + StringTable.CachedText450());
            }
            else if (appStart == bootloaderEnd)
            {
                // An application placed directly at the bootloader's end gets only an
                // informational hint, not an error.
                AddHint(findings, StringTable.CachedText821(), StringTable.CachedText834());
            }

            // The zero guard avoids a modulo by zero; ValidateFlashConsistency reports the zero
            // erase size. Example: 0x08004100 % 0x2000 leaves 0x100, so the start is not
            // erase-aligned and a warning is added.
            if (config.FlashEraseBlockSize != 0 && appStart % config.FlashEraseBlockSize != 0)
            {
                AddWarning(
                    findings,
                    StringTable.CachedText821(),
                    StringTable.CachedText822() + appStart.ToString(StringTable.CachedText823()) + StringTable.CachedText835() +
                    StringTable.CachedText832() + config.FlashEraseBlockSize.ToString(StringTable.CachedText534()) + StringTable.CachedText836());
            }
        }

        /// <summary>
        /// Compares the configured erase and write granularity with the profile's and with each
        /// other. A too-small write block is an error; erase mismatches are only warnings.
        /// </summary>
        private static void ValidateFlashConsistency(BootloaderConfig config, BootloaderTargetProfile profile, List<BootloaderValidationFinding> findings)
        {
            // Both sizes must be nonzero for the modulo checks below, so a zero in either reports
            // a single error and skips the rest of this group.
            if (config.FlashEraseBlockSize == 0 || config.FlashWriteBlockSize == 0)
            {
                AddError(findings, StringTable.CachedText837(), StringTable.CachedText838());
                return;
            }

            // With a profile write block of 8, a configured 4 is an error. 12 passes this test but
            // leaves remainder 4 in the next branch, which gives a warning. 16 gives neither.
            if (config.FlashWriteBlockSize < profile.WriteBlockSize)
            {
                AddError(
                    findings,
                    StringTable.CachedText839(),
                    StringTable.CachedText840() + config.FlashWriteBlockSize + StringTable.CachedText824() + profile.DisplayName +
                    StringTable.CachedText841() + StringTable.CachedText842() + profile.WriteBlockSize + StringTable.CachedText843());
            }
            else if (config.FlashWriteBlockSize % profile.WriteBlockSize != 0)
            {
                AddWarning(
                    findings,
                    StringTable.CachedText839(),
                    StringTable.CachedText840() + config.FlashWriteBlockSize + StringTable.CachedText844() + profile.DisplayName +
                    StringTable.CachedText306() + StringTable.CachedText842() + profile.WriteBlockSize + StringTable.CachedText845());
            }

            // Unlike the write block, an erase block smaller than the profile's is only a warning;
            // a non-multiple is also a warning, and the else keeps these two exclusive.
            if (config.FlashEraseBlockSize < profile.EraseBlockSize)
            {
                AddWarning(
                    findings,
                    StringTable.CachedText846(),
                    StringTable.CachedText847() + config.FlashEraseBlockSize.ToString(StringTable.CachedText534()) + StringTable.CachedText848() +
                    profile.DisplayName + StringTable.CachedText306() + StringTable.CachedText849() +
                    profile.EraseBlockSize.ToString(StringTable.CachedText534()) + StringTable.CachedText850());
            }
            else if (config.FlashEraseBlockSize % profile.EraseBlockSize != 0)
            {
                AddWarning(
                    findings,
                    StringTable.CachedText846(),
                    StringTable.CachedText847() + config.FlashEraseBlockSize.ToString(StringTable.CachedText534()) + StringTable.CachedText844() +
                    profile.DisplayName + StringTable.CachedText306() + StringTable.CachedText849() +
                    profile.EraseBlockSize.ToString(StringTable.CachedText534()) + StringTable.CachedText450());
            }

            // The erase block should hold a whole number of write blocks. Example: 4096 % 24
            // leaves 16, so a warning is added; 4096 % 8 leaves 0.
            if (config.FlashEraseBlockSize % config.FlashWriteBlockSize != 0)
            {
                AddWarning(
                    findings,
                    StringTable.CachedText846(),
                    StringTable.CachedText847() + config.FlashEraseBlockSize.ToString(StringTable.CachedText534()) + StringTable.CachedText851() +
                    StringTable.CachedText852() + config.FlashWriteBlockSize + StringTable.CachedText450());
            }

            // Any difference from the profile values adds a hint, even when the configured sizes
            // are valid multiples such as 16 against 8 that raised nothing above.
            if (config.FlashEraseBlockSize != profile.EraseBlockSize || config.FlashWriteBlockSize != profile.WriteBlockSize)
            {
                AddHint(
                    findings,
                    StringTable.CachedText853(),
                    StringTable.CachedText854() + config.FlashEraseBlockSize.ToString(StringTable.CachedText534()) + StringTable.CachedText855() +
                    config.FlashWriteBlockSize + StringTable.CachedText856() + profile.DisplayName + StringTable.CachedText857() +
                    StringTable.CachedText858() + profile.EraseBlockSize.ToString(StringTable.CachedText534()) + StringTable.CachedText855() +
                    profile.WriteBlockSize + StringTable.CachedText450());
            }
        }

        // --- UDS / CAN ---------------------------------------------------------------------------

        private void ValidateUds(BootloaderConfig config, BootloaderTargetProfile profile, List<BootloaderValidationFinding> findings)
        {
            // Each of the three IDs is range-checked on its own against the shared extended-ID
            // flag, so one call can add up to three errors.
            ValidateCanId(config.CanUdsRxId, StringTable.CachedText859(), StringTable.CachedText860(), config.CanIdExtended, findings);
            ValidateCanId(config.CanUdsTxId, StringTable.CachedText861(), StringTable.CachedText862(), config.CanIdExtended, findings);
            ValidateCanId(config.CanUdsFunctionalId, StringTable.CachedText863(), StringTable.CachedText864(), config.CanIdExtended, findings);

            // Equal request and response IDs, and a functional ID that reuses either physical ID,
            // are only warnings; the raw values are compared without regard to the extended flag.
            if (config.CanUdsRxId == config.CanUdsTxId)
            {
                AddWarning(findings, StringTable.CachedText865(), StringTable.CachedText866());
            }

            if (config.CanUdsFunctionalId == config.CanUdsRxId || config.CanUdsFunctionalId == config.CanUdsTxId)
            {
                AddWarning(findings, StringTable.CachedText863(), StringTable.CachedText867());
            }

            // A negative channel is an error. Channels above 7 are only a warning naming the
            // profile, so 0 to 7 pass silently.
            if (config.CanChannel < 0)
            {
                AddError(findings, StringTable.CachedText868(), StringTable.CachedText869());
            }
            else if (config.CanChannel > 7)
            {
                AddWarning(
                    findings,
                    StringTable.CachedText868(),
                    StringTable.CachedText870() + config.CanChannel + StringTable.CachedText871() + profile.DisplayName +
                    StringTable.CachedText306() + StringTable.CachedText872());
            }

            // A zero baudrate is an error and skips all other rate checks. Otherwise a rate can
            // still receive both a hint and an error from the branches below.
            if (config.CanBaudrate == 0)
            {
                AddError(findings, StringTable.CachedText873(), StringTable.CachedText874());
            }
            else
            {
                // A rate up to 1 Mbit/s that is missing from the standard list, such as 800000,
                // adds a hint; 1000000 is in the list, so it adds nothing here.
                if (!StandardBaudrates.Contains(config.CanBaudrate) && config.CanBaudrate <= ClassicCanMaxBaud)
                {
                    AddHint(
                        findings,
                        StringTable.CachedText873(),
                        config.CanBaudrate + StringTable.CachedText875() + StringTable.CachedText876());
                }

                // Rates above the classic maximum, for example 2000000, are an error on a profile
                // without CAN FD and only a hint on one that supports it.
                if (config.CanBaudrate > ClassicCanMaxBaud)
                {
                    if (!profile.SupportsCanFd)
                    {
                        AddError(
                            findings,
                            StringTable.CachedText873(),
                            profile.DisplayName + StringTable.CachedText306() + profile.CanPeripheral + StringTable.CachedText877() +
                            StringTable.CachedText878() + config.CanBaudrate + StringTable.CachedText879());
                    }
                    else
                    {
                        AddHint(
                            findings,
                            StringTable.CachedText873(),
                            config.CanBaudrate + StringTable.CachedText880() + StringTable.CachedText881());
                    }
                }
            }

            // Every profile without CAN FD yields exactly one finding here: an error if FD is
            // enabled, otherwise a hint that the peripheral lacks FD.
            if (config.CanFdEnabled && !profile.SupportsCanFd)
            {
                AddError(
                    findings,
                    StringTable.CachedText882(),
                    StringTable.CachedText883() + profile.DisplayName + StringTable.CachedText306() + profile.CanPeripheral + StringTable.CachedText884());
            }
            else if (!profile.SupportsCanFd)
            {
                AddHint(findings, StringTable.CachedText885(), profile.DisplayName + StringTable.CachedText306() + profile.CanPeripheral + StringTable.CachedText886());
            }

            // The data-phase rate is checked whenever FD is enabled, even on a profile already
            // flagged above for lacking FD support.
            if (config.CanFdEnabled)
            {
                // A data rate below the nominal rate is a warning. Example: nominal 500000 with
                // data 250000 warns. Only if that passes is the 8 Mbit/s upper bound checked, so
                // at most one warning is added.
                if (config.CanFdDataBaudrate < config.CanBaudrate)
                {
                    AddWarning(
                        findings,
                        StringTable.CachedText887(),
                        StringTable.CachedText888() + config.CanFdDataBaudrate + StringTable.CachedText889() + config.CanBaudrate + StringTable.CachedText890());
                }
                else if (config.CanFdDataBaudrate > 8_000_000)
                {
                    AddWarning(
                        findings,
                        StringTable.CachedText887(),
                        StringTable.CachedText888() + config.CanFdDataBaudrate + StringTable.CachedText891() + StringTable.CachedText892());
                }
            }
        }

        /// <summary>
        /// Adds at most one error for an ID. Example: 0x800 with extended off exceeds 0x7FF and is
        /// an error; 0x20000000 exceeds the 29-bit limit.
        /// </summary>
        private static void ValidateCanId(uint id, string field, string role, bool extended, List<BootloaderValidationFinding> findings)
        {
            // The early return stops an ID above the 29-bit limit from also drawing the 11-bit
            // error below.
            if (id > ExtendedCanIdMax)
            {
                AddError(
                    findings,
                    field,
                    StringTable.CachedText304() + role + StringTable.CachedText893() + id.ToString(StringTable.CachedText534()) +
                    StringTable.CachedText894() + StringTable.CachedText895() + ExtendedCanIdMax.ToString(StringTable.CachedText534()) +
                    StringTable.CachedText450());
                return;
            }

            // With the extended flag set, any ID up to 0x1FFFFFFF passes; without it, only IDs up
            // to 0x7FF pass.
            if (id > StandardCanIdMax && !extended)
            {
                AddError(
                    findings,
                    field,
                    StringTable.CachedText304() + role + StringTable.CachedText893() + id.ToString(StringTable.CachedText534()) +
                    StringTable.CachedText896() + StringTable.CachedText897() +
                    StringTable.CachedText898() + StandardCanIdMax.ToString(StringTable.CachedText534()) + StringTable.CachedText899());
            }
        }

        /// <summary>
        /// Checks the ISO-TP flow-control values; nothing here is an error.
        /// </summary>
        private static void ValidateIsoTp(BootloaderConfig config, List<BootloaderValidationFinding> findings)
        {
            // A block size of zero only earns a hint.
            if (config.IsoTpBlockSize == 0)
            {
                AddHint(findings, StringTable.CachedText900(), StringTable.CachedText901());
            }

            byte stMin = config.IsoTpStMin;
            // The STmin byte is valid in two bands: 0x00 to 0x7F and 0xF1 to 0xF9. The first band
            // adds nothing; any other value, such as 0x80 or 0xFA, adds a warning.
            bool millisecondRange = stMin <= 0x7F;
            bool microsecondRange = stMin is >= 0xF1 and <= 0xF9;
            if (!millisecondRange && !microsecondRange)
            {
                AddWarning(
                    findings,
                    StringTable.CachedText902(),
                    StringTable.CachedText903() + stMin.ToString(StringTable.CachedText448()) + StringTable.CachedText904() + StringTable.CachedText905());
            }
            else if (microsecondRange)
            {
                // For the upper band the hint reports the delay as (stMin minus 0xF0) times 100.
                // Example: 0xF5 gives 5 * 100 = 500 microseconds.
                AddHint(
                    findings,
                    StringTable.CachedText902(),
                    StringTable.CachedText906() + stMin.ToString(StringTable.CachedText448()) + StringTable.CachedText907() +
                    ((stMin - 0xF0) * 100) + StringTable.CachedText908() + StringTable.CachedText909());
            }
        }

        /// <summary>
        /// Checks the maximum transfer block length against fixed bounds, the write block size and
        /// the application size; only a zero length is an error.
        /// </summary>
        private static void ValidateTransferBlock(BootloaderConfig config, List<BootloaderValidationFinding> findings)
        {
            // A zero length returns at once, so the modulo and comparisons below never see it.
            if (config.MaxTransferBlockLength == 0)
            {
                AddError(findings, StringTable.CachedText910(), StringTable.CachedText911());
                return;
            }

            // Lengths from 1 to 7 warn; the later checks still run, so one length can collect
            // several findings.
            if (config.MaxTransferBlockLength < 8)
            {
                AddWarning(
                    findings,
                    StringTable.CachedText910(),
                    StringTable.CachedText912() + config.MaxTransferBlockLength + StringTable.CachedText913() + StringTable.CachedText914());
            }

            // The zero guard avoids a modulo by zero. Example: 4098 % 8 leaves 2, so the block
            // does not fill whole write units and a warning is added.
            if (config.FlashWriteBlockSize != 0 && config.MaxTransferBlockLength % config.FlashWriteBlockSize != 0)
            {
                AddWarning(
                    findings,
                    StringTable.CachedText910(),
                    StringTable.CachedText912() + config.MaxTransferBlockLength + StringTable.CachedText915() +
                    StringTable.CachedText916() + config.FlashWriteBlockSize + StringTable.CachedText917());
            }

            // Lengths above 4095 get a hint. 4098 from the example above therefore gets both this
            // hint and the alignment warning.
            if (config.MaxTransferBlockLength > IsoTpClassicLengthMax)
            {
                AddHint(
                    findings,
                    StringTable.CachedText910(),
                    StringTable.CachedText912() + config.MaxTransferBlockLength + StringTable.CachedText918() + StringTable.CachedText919());
            }

            // A block longer than a nonzero application size is a warning; a zero application size
            // skips the comparison.
            if (config.ApplicationSize != 0 && config.MaxTransferBlockLength > config.ApplicationSize)
            {
                AddWarning(
                    findings,
                    StringTable.CachedText910(),
                    StringTable.CachedText912() + config.MaxTransferBlockLength + StringTable.CachedText920() +
                    StringTable.CachedText921() + config.ApplicationSize.ToString(StringTable.CachedText534()) + StringTable.CachedText450());
            }
        }

        /// <summary>
        /// A checksum type of None adds a hint, plus a warning if application validation is on,
        /// then returns, so the CRC-size and zero-checksum hints cannot also appear.
        /// </summary>
        private static void ValidateChecksum(BootloaderConfig config, List<BootloaderValidationFinding> findings)
        {
            if (config.ChecksumType == BootloaderChecksumType.None)
            {
                AddHint(findings, StringTable.CachedText922(), StringTable.CachedText923());

                if (config.ApplicationValidationEnabled)
                {
                    AddWarning(findings, StringTable.CachedText924(), StringTable.CachedText925());
                }

                return;
            }

            // Only the CRC16 type is compared with the application size; above 65536 bytes it adds
            // a hint, not a warning.
            if (config.ChecksumType == BootloaderChecksumType.Crc16Ccitt && config.ApplicationSize > 65536)
            {
                AddHint(
                    findings,
                    StringTable.CachedText922(),
                    StringTable.CachedText926() + config.ApplicationSize.ToString(StringTable.CachedText534()) + StringTable.CachedText927() +
                    StringTable.CachedText928());
            }

            // With validation enabled, a stored checksum of zero is noted as a hint.
            if (config.ApplicationValidationEnabled && config.ApplicationChecksum == 0)
            {
                AddHint(findings, StringTable.CachedText929(), StringTable.CachedText930());
            }
        }

        /// <summary>
        /// Checks the timing values, whose names mark them as milliseconds. Low values warn and
        /// high values only hint.
        /// </summary>
        private static void ValidateTimeouts(BootloaderConfig config, List<BootloaderValidationFinding> findings)
        {
            // A zero boot timeout warns; above 60000 it only hints, and the else keeps these
            // exclusive.
            if (config.BootTimeoutMs == 0)
            {
                AddWarning(findings, StringTable.CachedText931(), StringTable.CachedText932());
            }
            else if (config.BootTimeoutMs > 60000)
            {
                AddHint(
                    findings,
                    StringTable.CachedText931(),
                    StringTable.CachedText933() + config.BootTimeoutMs + StringTable.CachedText934() + StringTable.CachedText935());
            }

            // S3 below 100 warns and above 60000 hints, so 100 to 60000 passes.
            if (config.S3TimeoutMs < 100)
            {
                AddWarning(
                    findings,
                    StringTable.CachedText613(),
                    StringTable.CachedText936() + config.S3TimeoutMs + StringTable.CachedText937() + StringTable.CachedText938());
            }
            else if (config.S3TimeoutMs > 60000)
            {
                AddHint(
                    findings,
                    StringTable.CachedText613(),
                    StringTable.CachedText936() + config.S3TimeoutMs + StringTable.CachedText939());
            }

            // A zero P2 warns. If P2* is also zero, neither of the two P2* checks below fires.
            if (config.P2ServerMaxMs == 0)
            {
                AddWarning(findings, StringTable.CachedText615(), StringTable.CachedText940());
            }

            // P2* must not be shorter than P2. Example: P2 50 with P2* 40 warns.
            if (config.P2StarServerMaxMs < config.P2ServerMaxMs)
            {
                AddWarning(
                    findings,
                    StringTable.CachedText617(),
                    StringTable.CachedText941() + config.P2StarServerMaxMs + StringTable.CachedText942() + config.P2ServerMaxMs +
                    StringTable.CachedText943() + StringTable.CachedText944());
            }

            // P2* values that are not a multiple of 10 add a hint. Example: 5005 gives remainder 5
            // and a hint; 5000 passes.
            if (config.P2StarServerMaxMs % 10 != 0)
            {
                AddHint(
                    findings,
                    StringTable.CachedText617(),
                    StringTable.CachedText945() + config.P2StarServerMaxMs + StringTable.CachedText946() + StringTable.CachedText947());
            }
        }

        // --- Routines / data / security ----------------------------------------------------------

        private static void ValidateRoutinesAndData(BootloaderConfig config, List<BootloaderValidationFinding> findings)
        {
            // Any two equal built-in routine IDs add one shared error, even when all three are
            // equal.
            if (config.EraseRoutineId == config.VerifyRoutineId
                || config.EraseRoutineId == config.CheckDependencyRoutineId
                || config.VerifyRoutineId == config.CheckDependencyRoutineId)
            {
                AddError(findings, StringTable.CachedText948(), StringTable.CachedText949());
            }

            // A fingerprint DID outside 0xF100 to 0xF1FF only adds a hint.
            if (config.FingerprintDid is < 0xF100 or > 0xF1FF)
            {
                AddHint(
                    findings,
                    StringTable.CachedText950(),
                    StringTable.CachedText951() + config.FingerprintDid.ToString(StringTable.CachedText655()) + StringTable.CachedText952() +
                    StringTable.CachedText953());
            }

            // A zero fingerprint length is an error, while lengths above 64 only warn.
            if (config.FingerprintLength == 0)
            {
                AddError(findings, StringTable.CachedText954(), StringTable.CachedText955());
            }
            else if (config.FingerprintLength > 64)
            {
                AddWarning(
                    findings,
                    StringTable.CachedText954(),
                    StringTable.CachedText956() + config.FingerprintLength + StringTable.CachedText957() + StringTable.CachedText958());
            }
        }

        /// <summary>
        /// Checks security-access settings. Level, attempt count and lockout are tested
        /// independently of one another.
        /// </summary>
        private static void ValidateSecurity(BootloaderConfig config, List<BootloaderValidationFinding> findings)
        {
            // The level must be in 1 to 0x3F. Both zero and values above 0x3F, such as 0x40, are
            // errors.
            if (config.SecurityLevel == 0)
            {
                AddError(findings, StringTable.CachedText959(), StringTable.CachedText960());
            }
            else if (config.SecurityLevel > 0x3F)
            {
                AddError(
                    findings,
                    StringTable.CachedText959(),
                    StringTable.CachedText961() + config.SecurityLevel.ToString(StringTable.CachedText534()) + StringTable.CachedText962() +
                    StringTable.CachedText963());
            }

            // Zero attempts is an error; more than 10 is only a hint.
            if (config.SecurityMaxAttempts == 0)
            {
                AddError(findings, StringTable.CachedText964(), StringTable.CachedText965());
            }
            else if (config.SecurityMaxAttempts > 10)
            {
                AddHint(findings, StringTable.CachedText964(), StringTable.CachedText966() + config.SecurityMaxAttempts + StringTable.CachedText967());
            }

            // A zero lockout adds only a hint.
            if (config.SecurityLockoutMs == 0)
            {
                AddHint(findings, StringTable.CachedText968(), StringTable.CachedText969());
            }
        }

        /// <summary>
        /// Scans the read DIDs in list order, checking for repeats and for the length rule on
        /// static sources.
        /// </summary>
        private static void ValidateDataIdentifiers(BootloaderConfig config, List<BootloaderValidationFinding> findings)
        {
            // The set records DIDs already seen. Add returns false for a repeat, so a DID listed
            // three times produces two errors, one for each extra copy.
            var seen = new HashSet<ushort>();
            foreach (BootloaderDataIdentifier did in config.ReadDataIdentifiers)
            {
                if (!seen.Add(did.Did))
                {
                    AddError(
                        findings,
                        StringTable.CachedText970(),
                        StringTable.CachedText971() + did.Did.ToString(StringTable.CachedText655()) + StringTable.CachedText972());
                }

                // Only static sources are length-checked; entries from other sources are not
                // length-checked here.
                if (did.Source == BootloaderDidSource.Static && (did.Length == 0 || did.Length > 8))
                {
                    // Static sources hold 1..8 bytes.
                    AddError(
                        findings,
                        StringTable.CachedText970(),
                        StringTable.CachedText973() + did.Did.ToString(StringTable.CachedText655()) + StringTable.CachedText974() +
                        did.Length + StringTable.CachedText975());
                }
            }
        }

        /// <summary>
        /// Checks custom routines for repeats among themselves, for clashes with the three built-in
        /// routine IDs, and for oversized request or response data.
        /// </summary>
        private static void ValidateRoutines(BootloaderConfig config, List<BootloaderValidationFinding> findings)
        {
            // The built-in IDs are gathered once so each custom routine can be matched against all
            // three.
            ushort[] builtIn = { config.EraseRoutineId, config.VerifyRoutineId, config.CheckDependencyRoutineId };
            var seenIds = new HashSet<ushort>();
            foreach (BootloaderRoutine routine in config.CustomRoutines)
            {
                // A repeated custom ID is an error for each extra copy. If that ID also equals a
                // built-in ID, the entry draws both errors.
                if (!seenIds.Add(routine.RoutineId))
                {
                    AddError(
                        findings,
                        StringTable.CachedText976(),
                        StringTable.CachedText977() + routine.RoutineId.ToString(StringTable.CachedText655()) + StringTable.CachedText978());
                }

                if (builtIn.Contains(routine.RoutineId))
                {
                    AddError(
                        findings,
                        StringTable.CachedText976(),
                        StringTable.CachedText979() + routine.RoutineId.ToString(StringTable.CachedText655()) + StringTable.CachedText980() +
                        StringTable.CachedText981());
                }

                // Request and response lengths above 64 are separate warnings, so one routine can
                // add two.
                if (routine.RequestDataLength > 64)
                {
                    AddWarning(
                        findings,
                        StringTable.CachedText976(),
                        StringTable.CachedText979() + routine.RoutineId.ToString(StringTable.CachedText655()) + StringTable.CachedText982() +
                        routine.RequestDataLength + StringTable.CachedText983() + StringTable.CachedText984());
                }

                if (routine.ResponseDataLength > 64)
                {
                    AddWarning(
                        findings,
                        StringTable.CachedText976(),
                        StringTable.CachedText979() + routine.RoutineId.ToString(StringTable.CachedText655()) + StringTable.CachedText985() +
                        routine.ResponseDataLength + StringTable.CachedText983() + StringTable.CachedText986());
                }
            }
        }

        /// <summary>
        /// Enabled watchdog or rollback features each add an informational hint; disabled features
        /// add nothing.
        /// </summary>
        private static void ValidateHardwareWatchdogAndRollback(BootloaderConfig config, List<BootloaderValidationFinding> findings)
        {
            if (config.WatchdogEnabled)
            {
                AddHint(findings, StringTable.CachedText987(), StringTable.CachedText988());
            }

            if (config.RollbackEnabled)
            {
                AddHint(findings, StringTable.CachedText989(), StringTable.CachedText990());
            }
        }

        /// <summary>
        /// Adds one hint per profile family named in the switch.
        /// </summary>
        private static void ValidateTargetProfile(BootloaderTargetProfile profile, List<BootloaderValidationFinding> findings)
        {
            // There is no default case, so a family not listed adds no finding.
            switch (profile.Family)
            {
                case BootloaderTargetFamily.S32K3:
                    AddHint(findings, StringTable.CachedText991(), profile.DisplayName + StringTable.CachedText992());
                    break;
                case BootloaderTargetFamily.MPC57:
                    AddHint(findings, StringTable.CachedText991(), profile.DisplayName + StringTable.CachedText993());
                    break;
                case BootloaderTargetFamily.STM32H7:
                    AddHint(
                        findings,
                        StringTable.CachedText991(),
                        profile.DisplayName + StringTable.CachedText994() + profile.WriteBlockSize + StringTable.CachedText995() +
                        StringTable.CachedText996());
                    break;
                case BootloaderTargetFamily.AT32UC3:
                    AddHint(findings, StringTable.CachedText991(), profile.DisplayName + StringTable.CachedText997());
                    break;
            }
        }

        /// <summary>
        /// Appends an Error finding. Like the other two helpers, it appends in call order and does
        /// not deduplicate.
        /// </summary>
        private static void AddError(List<BootloaderValidationFinding> findings, string field, string message)
        {
            findings.Add(new BootloaderValidationFinding(BootloaderValidationSeverity.Error, field, message));
        }

        /// <summary>
        /// Appends a Warning finding with the given field label and message.
        /// </summary>
        private static void AddWarning(List<BootloaderValidationFinding> findings, string field, string message)
        {
            findings.Add(new BootloaderValidationFinding(BootloaderValidationSeverity.Warning, field, message));
        }

        /// <summary>
        /// Appends a Hint finding, the lowest of the three severities used in this class.
        /// </summary>
        private static void AddHint(List<BootloaderValidationFinding> findings, string field, string message)
        {
            findings.Add(new BootloaderValidationFinding(BootloaderValidationSeverity.Hint, field, message));
        }
    }
}
