/*
 * Turns a DcmConfig into the text variables and boolean feature flags for the Dcm template, then
 * hands them to the base Generate together with the validation result. BuildTemplateVariables
 * walks services and their sub-functions, then DIDs, RIDs and security levels, in list order. It
 * appends formatted rows to one StringBuilder per table and finally packs the trimmed tables, the
 * counts, the timing values and the seed-key settings into one dictionary. BuildFeatureFlags reads
 * only the session settings and list sizes. Both builders are static and share no state, so they
 * can run in either order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using App.Localization;
using Configuration;
using PrivoTro;
using PrivoTro.Models.Common;
using PrivoTro.Models.Dcm;

namespace Generation;

/// <summary>
/// Builds the Dcm template variables and feature flags: services, sub-functions, DIDs, RIDs,
/// security levels, timing and the seed-key setting.
/// </summary>
internal sealed class DcmTemplateGenerator : TemplateGeneratorBase
{
    /// <summary>
    /// All three names resolve to the same module-name constant.
    /// </summary>
    public override string TemplateFolderName => DiagnosticConstants.DcmModuleName;
    protected override string Category => DiagnosticConstants.DcmModuleName;
    protected override string ModuleDisplayName => DiagnosticConstants.DcmModuleName;

    /// <summary>
    /// The optional root override goes to Generate unchanged. Only config is null-checked here.
    /// </summary>
    public GeneratedOutput CreateTemplate(DcmConfig config, string? templateRootOverride = null)
    {
        // A null config throws before validation or any building runs.
        ArgumentNullException.ThrowIfNull(config);
        // As in the Dem generator, the variables are built whatever the validation outcome.
        var validation = config.ValidateConfig();
        IReadOnlyDictionary<string, string> variables = BuildTemplateVariables(config);
        IReadOnlyDictionary<string, bool> featureFlags = BuildFeatureFlags(config);
        return Generate(validation, variables, featureFlags, templateRootOverride);
    }

    /// <summary>
    /// Each service yields two rows in the service table and one row in the service config table.
    /// Each sub-function yields one row in each of the two sub-function tables.
    /// </summary>
    private static Dictionary<string, string> BuildTemplateVariables(DcmConfig config)
    {
        var serviceTable = new StringBuilder();
        var serviceConfigTable = new StringBuilder();
        var subFunctionIdTable = new StringBuilder();
        var subfunctionTable = new StringBuilder();
        // Counted across all services, because the sub-function table is flat and has no
        // per-service count.
        int subFunctionCount = 0;

        // Rows follow config.Services order, and sub-functions follow their own list order inside
        // each service.
        foreach (DcmService service in config.Services)
        {
            // The converted name is used in both service tables, so both rows for a service carry
            // the same identifier.
            string serviceName = ConfigNaming.ToIdentifierName(service.Name);
            // The name is left-aligned and padded with spaces to 30 characters, but longer names
            // are not cut. Sid is written as at least two uppercase hex digits, for example 34
            // gives 22.
            serviceTable.AppendLine($"{DiagnosticConstants.DcmServiceRowPrefix}{serviceName,-30}{DiagnosticConstants.HexValueOpen}{service.Sid:X2}{DiagnosticConstants.ConfigRowSuffix}");
            // This row writes Enabled as the digits 1 or 0 rather than the Bool constants used in
            // the other tables.
            serviceTable.AppendLine($"{DiagnosticConstants.DcmServiceEnabledPrefix}{serviceName}{DiagnosticConstants.DcmServiceEnabledSeparator}{(service.Enabled ? 1 : 0)}{DiagnosticConstants.ConfigRowSuffix}");
            // Session bits: default 0x01, programming 0x02, extended 0x04. For example, default
            // and extended give 0x05.
            int allowedSessions = (service.AllowedInDefault ? 0x01 : 0)
                | (service.AllowedInProgramming ? 0x02 : 0)
                | (service.AllowedInExtended ? 0x04 : 0);
            // Row layout: SID, enabled flag, the session mask as two hex digits, and
            // MinSecurityLevel in decimal.
            serviceConfigTable.AppendLine($"{DiagnosticConstants.DcmSidHexPrefix}{service.Sid:X2}{DiagnosticConstants.ValueSeparator}{Bool(service.Enabled)}{DiagnosticConstants.DcmSessionHexPrefix}{allowedSessions:X2}{DiagnosticConstants.ValueSeparator}{service.MinSecurityLevel}{DiagnosticConstants.DcmHandlerSeparator}");

            // A service with no sub-functions adds nothing to either sub-function table.
            foreach (DcmSubFunction subFunction in service.SubFunctions)
            {
                string subFnName = ConfigNaming.ToIdentifierName(subFunction.Name);
                // The sub-function identifier is made of the converted service name, then the
                // CachedText721 text, then the converted sub-function name padded to 26
                // characters. The sub-function Id is written in hex.
                subFunctionIdTable.AppendLine($"{DiagnosticConstants.DcmSubFunctionRowPrefix}{serviceName}{StringTable.CachedText721()}{subFnName,-26}{DiagnosticConstants.HexValueOpen}{subFunction.Id:X2}{DiagnosticConstants.ConfigRowSuffix}");
                // The service and sub-function names go in raw here, while the identifier tables
                // above use the converted names.
                subfunctionTable.AppendLine($"{DiagnosticConstants.DcmSidHexPrefix}{service.Sid:X2}{DiagnosticConstants.DtcMacroSeparator}{subFunction.Id:X2}{DiagnosticConstants.ValueSeparator}{Bool(subFunction.Enabled)}{DiagnosticConstants.DcmSessionMaskSuffix}{service.Name}{DiagnosticConstants.DcmSubCommentSep}{subFunction.Name}{DiagnosticConstants.DcmSubCommentEnd}");
                // This count feeds the sub-function count variable, because no single list holds
                // all sub-functions.
                subFunctionCount++;
            }
        }

        var didIdTable = new StringBuilder();
        var didTable = new StringBuilder();
        foreach (DcmDid did in config.Dids)
        {
            string didName = ConfigNaming.ToIdentifierName(did.Name);
            // A DID id that does not parse becomes 0000. The same holds for RID ids.
            HexParse.TryParseHex(did.Id, out uint didId);
            // The length is kept in the range 1 to 255, so 0 becomes 1 and 300 becomes 255.
            int length = Math.Clamp(did.Length, 1, 255);
            // Any data source other than NvMBlock or RuntimeCallback maps to the ROM constant.
            string source = did.DataSource switch
            {
                DcmDidDataSource.NvMBlock => DiagnosticConstants.DcmDidSrcNvm,
                DcmDidDataSource.RuntimeCallback => DiagnosticConstants.DcmDidSrcRuntime,
                _ => DiagnosticConstants.DcmDidSrcRom
            };

            // The id is written as at least four hex digits, so a parsed value of 0x190 appears as
            // 0190.
            didIdTable.AppendLine($"{DiagnosticConstants.DcmDidIdPrefix}{didName,-26}{DiagnosticConstants.HexValueOpen}{didId:X4}{DiagnosticConstants.ConfigRowSuffix}");
            // The row holds the read flag, the write flag, the clamped length and the source
            // constant, in that order.
            didTable.AppendLine($"{DiagnosticConstants.DcmDidRowPrefix}{didName}{DiagnosticConstants.ListSeparator}{Bool(did.ReadEnabled)}{DiagnosticConstants.ListSeparator}{Bool(did.WriteEnabled)}{DiagnosticConstants.ListSeparator}{length}{DiagnosticConstants.ValueSeparator}{source}{DiagnosticConstants.RowClose}");
        }

        var ridIdTable = new StringBuilder();
        var ridTable = new StringBuilder();
        // Each RID adds one row to the id table and one row to the RID table, in list order.
        foreach (DcmRid rid in config.Rids)
        {
            string ridName = ConfigNaming.ToIdentifierName(rid.Name);
            // The parse result is ignored. An id that fails to parse stays 0.
            HexParse.TryParseHex(rid.Id, out uint ridId);
            // Request and response lengths are kept in the range 0 to 65535, and negative values
            // become 0.
            int requestLength = Math.Clamp(rid.RequestDataLength, 0, ushort.MaxValue);
            int responseLength = Math.Clamp(rid.ResponseDataLength, 0, ushort.MaxValue);
            // Like the DID ids, the RID id is padded to 26 characters and written as at least four
            // hex digits.
            ridIdTable.AppendLine($"{DiagnosticConstants.DcmRidIdPrefix}{ridName,-26}{DiagnosticConstants.HexValueOpen}{ridId:X4}{DiagnosticConstants.ConfigRowSuffix}");
            // Row layout: the start, stop and request-results flags, then the request and response
            // lengths in decimal.
            ridTable.AppendLine($"{DiagnosticConstants.DcmRidRowPrefix}{ridName}{DiagnosticConstants.ListSeparator}{Bool(rid.StartEnabled)}{DiagnosticConstants.ListSeparator}{Bool(rid.StopEnabled)}{DiagnosticConstants.ListSeparator}{Bool(rid.RequestResultsEnabled)}{DiagnosticConstants.ListSeparator}{requestLength}{DiagnosticConstants.ValueSeparator}{responseLength}{DiagnosticConstants.DcmHandlerSeparator}");
        }

        var securityLevelTable = new StringBuilder();
        var securityLevelTiming = new StringBuilder();
        // Each security level adds one name row and one timing row.
        foreach (DcmSecurityLevel securityLevel in config.SecurityLevels)
        {
            string levelName = ConfigNaming.ToIdentifierName(securityLevel.Name);
            // Level is written in decimal here, unlike the hex service and DID ids.
            securityLevelTable.AppendLine($"{DiagnosticConstants.DcmSecurityLevelRowPrefix}{levelName,-26}{DiagnosticConstants.ConfigRowOpen}{securityLevel.Level}{DiagnosticConstants.ConfigRowSuffix}");
            // The seed size, key size, attempt limit and delay are copied as they are, with no
            // clamping or fallback.
            securityLevelTiming.AppendLine($"{DiagnosticConstants.RowOpen}{securityLevel.Level}{DiagnosticConstants.ValueSeparator}{securityLevel.SeedSize}{DiagnosticConstants.ValueSeparator}{securityLevel.KeySize}{DiagnosticConstants.ValueSeparator}{securityLevel.MaxAttempts}{DiagnosticConstants.ValueSeparator}{securityLevel.DelayMs}{DiagnosticConstants.DcmHandlerSeparator}");
        }

        // Any algorithm other than XOR or ADD maps to the none constant.
        string seedKeyAlgorithmConstant = config.SeedKeyAlgorithm switch
        {
            DcmSeedKeyAlgorithm.XorConstant => DiagnosticConstants.DcmSeedKeyConstXor,
            DcmSeedKeyAlgorithm.AddConstant => DiagnosticConstants.DcmSeedKeyConstAdd,
            _ => DiagnosticConstants.DcmSeedKeyConstNone
        };

        // Keys are compared ordinally, and numbers are formatted with the invariant culture so
        // they carry no culture-specific formatting. TrimEnd removes the last line break, so the
        // final row of each table ends without one. The two service tables stay empty strings when
        // there are no services, while every other table falls back to its own None constant. The
        // seed-key constant is written after HexPrefix as at least two hex digits.
        return new Dictionary<string, string>(System.StringComparer.Ordinal)
        {
            [DiagnosticConstants.DcmS3TimeoutVariable] = config.S3TimeoutMs.ToString(System.Globalization.CultureInfo.InvariantCulture),
            [DiagnosticConstants.DcmP2ServerVariable] = config.P2ServerMaxMs.ToString(System.Globalization.CultureInfo.InvariantCulture),
            [DiagnosticConstants.DcmP2StarServerVariable] = config.P2StarServerMaxMs.ToString(System.Globalization.CultureInfo.InvariantCulture),
            [DiagnosticConstants.DcmSeedKeyAlgorithmVariable] = seedKeyAlgorithmConstant,
            [DiagnosticConstants.DcmSeedKeyConstantVariable] = $"{DiagnosticConstants.HexPrefix}{config.SeedKeyConstant:X2}",
            [DiagnosticConstants.DcmServiceCountVariable] = config.Services.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
            [DiagnosticConstants.DcmSubFunctionCountVariable] = subFunctionCount.ToString(System.Globalization.CultureInfo.InvariantCulture),
            [DiagnosticConstants.DcmDidCountVariable] = config.Dids.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
            [DiagnosticConstants.DcmRidCountVariable] = config.Rids.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
            [DiagnosticConstants.DcmSecurityLevelCountVariable] = config.SecurityLevels.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
            [DiagnosticConstants.DcmServiceTableVariable] = serviceTable.ToString().TrimEnd('\r', '\n'),
            [DiagnosticConstants.DcmServiceConfigTableVariable] = serviceConfigTable.ToString().TrimEnd('\r', '\n'),
            [DiagnosticConstants.DcmSubFunctionIdTableVariable] = subFunctionIdTable.Length > 0 ? subFunctionIdTable.ToString().TrimEnd('\r', '\n') : DiagnosticConstants.DcmSubFunctionIdTableNone,
            [DiagnosticConstants.DcmSubFunctionTableVariable] = subfunctionTable.Length > 0 ? subfunctionTable.ToString().TrimEnd('\r', '\n') : DiagnosticConstants.DcmSubFunctionTableNone,
            [DiagnosticConstants.DcmDidIdNamesVariable] = didIdTable.Length > 0 ? didIdTable.ToString().TrimEnd('\r', '\n') : DiagnosticConstants.DcmDidIdNamesNone,
            [DiagnosticConstants.DcmDidTableVariable] = didTable.Length > 0 ? didTable.ToString().TrimEnd('\r', '\n') : DiagnosticConstants.DcmDidTableNone,
            [DiagnosticConstants.DcmRidIdTableVariable] = ridIdTable.Length > 0 ? ridIdTable.ToString().TrimEnd('\r', '\n') : DiagnosticConstants.DcmRidIdTableNone,
            [DiagnosticConstants.DcmRidTableVariable] = ridTable.Length > 0 ? ridTable.ToString().TrimEnd('\r', '\n') : DiagnosticConstants.DcmRidTableNone,
            [DiagnosticConstants.DcmSecurityLevelTableVariable] = securityLevelTable.Length > 0 ? securityLevelTable.ToString().TrimEnd('\r', '\n') : DiagnosticConstants.DcmSecurityLevelTableNone,
            [DiagnosticConstants.DcmSecurityLevelTimingVariable] = securityLevelTiming.Length > 0 ? securityLevelTiming.ToString().TrimEnd('\r', '\n') : DiagnosticConstants.DcmSecurityLevelTimingNone
        };
    }

    /// <summary>
    /// The DID, RID and security-level flags follow only whether the list has entries. The
    /// sub-function flag is set when any service has at least one sub-function, whether or not it
    /// is enabled.
    /// </summary>
    private static Dictionary<string, bool> BuildFeatureFlags(DcmConfig config) =>
        new(System.StringComparer.Ordinal)
        {
            [DiagnosticConstants.FlagProgrammingSession] = config.ProgrammingSessionEnabled,
            [DiagnosticConstants.FlagExtendedSession] = config.ExtendedSessionEnabled,
            [DiagnosticConstants.FlagDidEnabled] = config.Dids.Count > 0,
            [DiagnosticConstants.FlagRidEnabled] = config.Rids.Count > 0,
            [DiagnosticConstants.FlagSecurityLevelEnabled] = config.SecurityLevels.Count > 0,
            [DiagnosticConstants.FlagSubFunctionEnabled] = config.Services.Any(static s => s.SubFunctions.Count > 0)
        };

    /// <summary>
    /// This maps a flag to the template's true and false constants and is used by every table row
    /// except the service-enabled row.
    /// </summary>
    private static string Bool(bool value) => value ? DiagnosticConstants.BoolTrue : DiagnosticConstants.BoolFalse;
}
