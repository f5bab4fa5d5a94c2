/*
 * Runs one check of the bundled tool without a UI and returns a process exit code: 0 on pass, 1 or
 * 2 when an input file is missing, 3 when the DBC does not load, 4 when flash normalization yields
 * no bytes. Run checks the inputs, brings up resource protection, then builds a ParityReport in a
 * fixed order: config, DBC load and UDS IDs, flash normalization, bundled text lengths. The report
 * is written as JSON before the load and flash results are judged, so a summary exists even for
 * exit codes 3 and 4.
 */
using System.Security.Cryptography;
using System.Text.Json;
using PrivoTro.Configuration;
using PrivoTro.Coordinators;
using PrivoTro.DBC;
using PrivoTro.Models;
using PrivoTro.Protection;
using PrivoTro.Services;
using ToolConfig = PrivoTro.Configuration.ToolConfig;

namespace PrivoTro.Tools;

/// <summary>
/// Headless parity harness for the bundled tool: reports the protection state,
/// the schema definitions and the bundled resource hashes, loads a DBC, resolves
/// the UDS contract, normalizes a flash image and writes a JSON summary.
/// </summary>
public static class HeadlessParityRunner
{
    public static int Run(string dbcFile, string flashFile, string outputRoot)
    {
        // Input checks come before any output directory or protection setup, so a missing file
        // leaves nothing behind.
        if (!File.Exists(dbcFile))
        {
            Console.Error.WriteLine($"FAIL: DBC input not found: {dbcFile}");
            return 1;
        }
        if (!File.Exists(flashFile))
        {
            Console.Error.WriteLine($"FAIL: flash input not found: {flashFile}");
            return 2;
        }

        // The directory must exist before the flash copy and the summary write below; it is a
        // no-op if it already exists.
        Directory.CreateDirectory(outputRoot);

        // Protection is static and process-global: bring it up before composing any coordinator.
        ResourceBootstrap.Initialize();

        // The services are disposed only when Run returns, after every step below has used them.
        using var services = new ToolServices(null);
        var coordinator = new ConfigCoordinator(services, null);
        coordinator.LoadOrCreateConfig();

        // Schema names are sorted ordinally and case-insensitively so the JSON order does not
        // depend on the order the store returns.
        var report = new ParityReport
        {
            ProtectedBundleActive = ResourceBootstrap.IsProtectedBundleActive,
            ConfigToolName = coordinator.Current.ToolName,
            ConfigVersion = coordinator.Current.Version,
            SchemaFileNames = ToolConfigStore.GetSchemaDefinitions().Select(d => d.FileName).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToArray(),
            SchemaDisplayNames = ToolConfigStore.GetSchemaDisplayNames().OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToArray(),
            ResourceHashes = CollectResourceHashes(),
            SchemaHashes = CollectSchemaHashes(),
            PcanAvailability = PCANLibrary.GetAvailability()
        };

        // DBC through the loader coordinator.
        var loader = new DbcLoaderCoordinator(services, coordinator);
        // The source path must be set before LoadDbc, which reads it.
        loader.SourceFilePath = dbcFile;
        loader.LoadDbc();
        // The status is kept as the enum's name, which is what the check near the end compares
        // against with nameof.
        report.DbcStatus = loader.Status.ToString();
        // Counts and UDS IDs are filled only for a loaded, non-null database; otherwise they stay
        // 0 and false in the JSON.
        if (loader.Status == ConversionStatus.Loaded && loader.Database is { } database)
        {
            report.DbcEcuCount = database.Ecus.Count;
            report.DbcMessageCount = database.Messages.Count;
            report.DbcSignalCount = database.Signals.Count;

            // UDS contract resolution for the first ECU.
            var ecuName = database.Ecus.FirstOrDefault()?.EcuName ?? "BRATAVIK-UDSonCAN";
            // The fallback ECU name is used only when the database lists no ECUs.
            var resolved = ConversionContractResolver.Resolve(database, ecuName);
            report.UdsRequestId = resolved.RequestId;
            report.UdsResponseId = resolved.ResponseId;
            report.UdsResolvedFromDatabase = resolved.ResolvedFromDatabase;
        }

        // Flash: normalizer over an output-root copy, never the source or the bundle in place.
        var stagedFlash = Path.Combine(outputRoot, Path.GetFileName(flashFile));
        // The normalizer works on a copy in the output root, replacing any earlier copy of the
        // same name.
        File.Copy(flashFile, stagedFlash, overwrite: true);
        var normalized = PrineTecCanFlNormalizer.Normalize(stagedFlash, out var normalizeNote);
        report.FlashRegions = normalized.Regions.Count;
        // The total sums region lengths, e.g. regions of 4096 and 2048 bytes give 6144 and a pass
        // on the byte check.
        report.FlashTotalBytes = normalized.Regions.Sum(r => r.Length);
        report.FlashNote = normalizeNote;
        // A missing normalized file gives an empty hash rather than an exception.
        report.FlashNormalizedSha256 = File.Exists(normalized.NormalizedFilePath) ? Sha256File(normalized.NormalizedFilePath) : string.Empty;

        // EULA + release notes (both pass through the bundled resource provider).
        report.EulaLength = BundledAssetReader.ReadText(UtilityConstAnnotations.EulaRelativePath).Length;
        // Length counts characters of the text read, not bytes on disk.
        report.ReleaseNotesLength = BundledAssetReader.ReadText(UtilityConstAnnotations.ReleaseNoteRelativePath).Length;

        // The fixed file name means each run overwrites the previous summary in the same output
        // root.
        var summaryPath = Path.Combine(outputRoot, "bundle-parity-summary.json");
        // The report has no naming policy, so keys keep the PascalCase property names.
        var json = JsonSerializer.Serialize(report, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(summaryPath, json);

        // Reached only after the summary is written, so failures here still leave the JSON for
        // inspection.
        if (report.DbcStatus != nameof(ConversionStatus.Loaded))
        {
            Console.Error.WriteLine($"FAIL: absorbed DBC did not load: {report.DbcStatus}");
            return 3;
        }
        // Either no regions or regions adding up to zero bytes counts as a failed normalization.
        if (report.FlashRegions <= 0 || report.FlashTotalBytes <= 0)
        {
            Console.Error.WriteLine("FAIL: absorbed flash normalization produced no regions.");
            return 4;
        }

        Console.WriteLine($"[BundleParity] PASS - wrote {summaryPath}");
        Console.WriteLine($"  protected_bundle_active: {report.ProtectedBundleActive}");
        Console.WriteLine($"  schemas_through_asset_provider: {report.SchemaFileNames.Length} dbc_ecus: {report.DbcEcuCount} flash_bytes: {report.FlashTotalBytes}");

        return 0;
    }

    /// <summary>
    /// Hashes four bundled files, each found by passing directory, subfolder and file name to the
    /// bootstrap's bundle path resolver.
    /// </summary>
    private static Dictionary<string, string> CollectResourceHashes()
    {
        var checks = new (string Label, string Directory, string Folder, string FileName)[]
        {
            ("embedded_config", UtilityConstAnnotations.AssetsDirectory, UtilityConstAnnotations.ConfigSubdirectory, UtilityConstAnnotations.PrimaryConfigRelativePath),
            ("embedded_snapshot", UtilityConstAnnotations.AssetsDirectory, UtilityConstAnnotations.ConfigSubdirectory, UtilityConstAnnotations.SnapshotConfigRelativePath),
            ("license_eula", UtilityConstAnnotations.AssetsDirectory, UtilityConstAnnotations.LicenseSubdirectory, UtilityConstAnnotations.EulaRelativePath),
            ("release_notes", UtilityConstAnnotations.AssetsDirectory, UtilityConstAnnotations.LicenseSubdirectory, UtilityConstAnnotations.ReleaseNoteRelativePath)
        };

        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in checks)
        {
            var path = ResourceBootstrap.ResolveBundlePath(new[] { item.Directory, item.Folder, item.FileName });
            // A file that does not resolve to an existing path maps to an empty string, so every
            // label is always present in the JSON.
            map[item.Label] = File.Exists(path) ? Sha256File(path) : string.Empty;
        }

        return map;
    }

    private static Dictionary<string, string> CollectSchemaHashes()
    {
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var definition in ToolConfigStore.GetSchemaDefinitions())
        {
            map[$"schema_{definition.FileName}"] = string.Empty;
        }

        map["schema_build_info_xml"] = string.Empty;
        return map;
    }

    /// <summary>
    /// Streams the file into SHA-256 and returns 64 lowercase hex characters, since ToHexString
    /// yields uppercase.
    /// </summary>
    private static string Sha256File(string path)
    {
        using var stream = File.OpenRead(path);
        return Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant();
    }

    /// <summary>
    /// Plain settable properties so System.Text.Json can serialize it; defaults keep strings and
    /// arrays non-null in the output when a step leaves them unset.
    /// </summary>
    private sealed class ParityReport
    {
        public bool ProtectedBundleActive { get; set; }
        public string ConfigToolName { get; set; } = string.Empty;
        public string ConfigVersion { get; set; } = string.Empty;
        public string[] SchemaFileNames { get; set; } = Array.Empty<string>();
        public string[] SchemaDisplayNames { get; set; } = Array.Empty<string>();
        public Dictionary<string, string> ResourceHashes { get; set; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> SchemaHashes { get; set; } = new(StringComparer.OrdinalIgnoreCase);
        public string DbcStatus { get; set; } = string.Empty;
        public int DbcEcuCount { get; set; }
        public int DbcMessageCount { get; set; }
        public int DbcSignalCount { get; set; }
        public uint UdsRequestId { get; set; }
        public uint UdsResponseId { get; set; }
        public bool UdsResolvedFromDatabase { get; set; }
        public int FlashRegions { get; set; }
        public long FlashTotalBytes { get; set; }
        public string FlashNote { get; set; } = string.Empty;
        public string FlashNormalizedSha256 { get; set; } = string.Empty;
        public string PcanAvailability { get; set; } = string.Empty;
        public int EulaLength { get; set; }
        public int ReleaseNotesLength { get; set; }
    }
}
