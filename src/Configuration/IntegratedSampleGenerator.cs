/*
 * Builds the plan for an integrated bootloader sample from one IntegratedSampleConfig: a list of
 * driver folders to copy and a list of generated text files, plus warnings and missing-item
 * messages. Generate checks the config and the input folders in order, and returns early on the
 * first blocking problem. It then collects the copy requests and renders templates from the
 * located template root. It uses one shared token dictionary and one shared block dictionary built
 * from the target profile and the bootloader settings. The helper methods only build strings.
 * Generate is the one method that reads the file system.
 */
using System.Globalization;
using System.Text;
using PrivoTro;
using PrivoTro.Models;
using PrivoTro.Models.Bootloader;
using PrivoTro.Models.IntegratedSample;

namespace Configuration;

/// <summary>
/// Keeps no per-call state apart from the template renderer, so one instance can run Generate again
/// with different requests.
/// </summary>
internal sealed class IntegratedSampleGenerator
{
    /// <summary>
    /// Name list passed with both the Common/Inc and Common/Src copy requests under the MCU driver
    /// folder.
    /// </summary>
    private static readonly string[] SharedHeaders =
    [
        "<shared-header-1>",
        "<shared-header-2>",
        "<shared-header-3>",
        "<shared-header-4>",
        "<shared-header-5>",
        "<shared-header-6>"
    ];

    /// <summary>
    /// Each name is a folder under StaticEcuRoot. If it exists, it is copied to
    /// bootloader/&lt;name&gt;. If not, a warning is added and generation goes on.
    /// </summary>
    private static readonly string[] BootloaderRuntimeCopyNames =
    [
        "<runtime-folder-1>",
        "<runtime-folder-2>",
        "<runtime-folder-3>",
        "<runtime-folder-4>",
        "<runtime-folder-5>",
        "<runtime-folder-6>"
    ];

    /// <summary>
    /// Shared by both RenderTemplate overloads. Each render gets its own token dictionary, so the
    /// renderer receives no state that carries over between files.
    /// </summary>
    private readonly TemplateRenderer _templateEngine = new();

    /// <summary>
    /// Returns GenerationResult(copyRequests, files, warnings, missing). Failed validation, a null
    /// McuDriverDir and a missing StaticEcuRoot each return at once with no copies and no files. A
    /// missing template root returns the copy requests but no files.
    /// </summary>
    public GenerationResult Generate(
        IntegratedSampleConfig request,
        string? templateRootOverride = null)
    {
        ArgumentNullException.ThrowIfNull(request);

        List<string> missing = [];
        List<string> warnings = [];

        // Validation warnings are kept even when validation fails. Its errors go into the same
        // slot of the result that the missing messages use.
        BootloaderConfigValidation validation = request.Bootloader.Validate();
        warnings.AddRange(validation.Warnings);
        if (validation.HasErrors)
        {
            return new GenerationResult([], [], warnings, validation.Errors);
        }

        if (request.McuDriverDir is null)
        {
            missing.Add($"McuDriver target folder '{request.McuFolderName}' was not found under '{request.McuDriversRoot}'.");
            return new GenerationResult([], [], warnings, missing);
        }

        if (!Directory.Exists(request.StaticEcuRoot))
        {
            missing.Add($"Static ECU root was not found: '{request.StaticEcuRoot}'.");
            return new GenerationResult([], [], warnings, missing);
        }

        string mcuRoot = request.McuDriverDir;

        // Both Common requests use the same MCU root as their source and differ only in the
        // subfolder.
        List<DriverProject> copyRequests =
        [
            new(mcuRoot, "Common/Inc", SharedHeaders),
            new(mcuRoot, "Common/Src", SharedHeaders)
        ];

        foreach (string copyName in BootloaderRuntimeCopyNames)
        {
            string source = Path.Combine(request.StaticEcuRoot, copyName);
            if (Directory.Exists(source))
            {
                copyRequests.Add(new DriverProject(source, $"bootloader/{copyName}", Array.Empty<string>()));
            }
            else
            {
                warnings.Add($"{copyName} was not found; only copied iBoot sources that exist: Signature, Communication, Flash_Driver.");
            }
        }

        // The power driver is looked up next to StaticEcuRoot. For example, StaticEcuRoot
        // "/work/ecu/Static" gives "/work/ecu/Power_Driver/Inc". If StaticEcuRoot has no parent,
        // the path is built under StaticEcuRoot itself.
        string power = Directory.GetParent(request.StaticEcuRoot)?.FullName ?? request.StaticEcuRoot;
        string powerInclude = Path.Combine(power, "Power_Driver", "Inc");
        if (Directory.Exists(powerInclude))
        {
            copyRequests.Add(new DriverProject(powerInclude, "bootloader/ExternalWatchdog", Array.Empty<string>()));
        }
        else
        {
            warnings.Add($"Power_Driver include folder was not found at '{powerInclude}'; external watchdog include may be missing.");
        }

        List<GeneratedCodeFile> files = [];
        // Only checked after the copy requests are complete, so a missing template root still
        // returns the folders to copy.
        string? templateRoot = TemplateLocator.Find(templateRootOverride);
        if (templateRoot is null || !Directory.Exists(templateRoot))
        {
            missing.Add("Solution templates root was not found for integrated sample generation.");
            return new GenerationResult(copyRequests, files, warnings, missing);
        }

        // Built once and shared by every template rendered below. Each RenderTemplate call copies
        // the tokens before adding its own header token.
        Dictionary<string, string> tokens = BuildTemplateTokens(request);
        Dictionary<string, bool> blocks = BuildTemplateBlocks(request);

        // The linker script is copied as it is, not rendered. If the file is absent, it is skipped
        // without a warning or a missing entry.
        string ldPath = Path.Combine(request.StaticEcuRoot, "Linker_Script_File.ld");
        if (File.Exists(ldPath))
        {
            files.Add(new GeneratedCodeFile
            {
                FileName = "Linker_Script_File.ld",
                RelativePath = "bootloader/Linker_Script_File.ld",
                Content = File.ReadAllText(ldPath),
                Category = "integrated-sample"
            });
        }

        // The BSP common template writes to a relative path equal to its template name. Without
        // it, the file is reported as missing and not rendered.
        string bspCommonFile = Path.Combine(templateRoot, IntegratedSampleTemplateNames.BspCommon.Replace('/', Path.DirectorySeparatorChar) + ".template");
        if (File.Exists(bspCommonFile))
            files.Add(RenderTemplate(templateRoot, IntegratedSampleTemplateNames.BspCommon, IntegratedSampleTemplateNames.BspCommon, tokens, blocks, request));
        else
            missing.Add($"BSP common template was not found: '{bspCommonFile}'.");
        // This overload returns null, with a warning, when the family has no override template.
        // The null-forgiving operator only silences the compiler. The null entry is removed by
        // RemoveAll further down.
        files.Add(RenderTemplate(templateRoot, request, tokens, blocks, warnings)!);
        // Always added, because it is built only from the request and needs no template.
        files.Add(new GeneratedCodeFile
        {
            FileName = "integrated_config.env",
            RelativePath = "integrated_config.env",
            Content = BuildIntegratedConfigEnv(request),
            Category = "integrated-sample"
        });
        files.Add(new GeneratedCodeFile
        {
            FileName = "iboot_integrated_config.env",
            RelativePath = "iboot_integrated_config.env",
            Content = BuildTargetHeader(request),
            Category = "integrated-sample"
        });

        // Drops the null that the override renderer adds when its template is missing, so callers
        // never see null files.
        files.RemoveAll(file => file is null);
        return new GenerationResult(copyRequests, files, warnings, missing);
    }

    /// <summary>
    /// The caller must check that the template exists, since the read throws if it is absent.
    /// Template "a/b" is read from "&lt;root&gt;/a/b.template" with the platform separator, and the
    /// output file name is the last part of relativePath.
    /// </summary>
    private GeneratedCodeFile RenderTemplate(
        string templateRoot,
        string templateName,
        string relativePath,
        IReadOnlyDictionary<string, string> existingTokens,
        IReadOnlyDictionary<string, bool> existingBlocks,
        IntegratedSampleConfig request)
    {
        string source = File.ReadAllText(Path.Combine(templateRoot, templateName.Replace('/', Path.DirectorySeparatorChar) + ".template"));
        // Copies the shared tokens with ordinal keys and then sets IFX_BSP_TARGET_HEADER. The set
        // replaces any value already under that key, so each file gets a header naming itself.
        Dictionary<string, string> tokens = new(existingTokens.ToDictionary(pair => pair.Key, pair => pair.Value), StringComparer.Ordinal)
        {
            ["IFX_BSP_TARGET_HEADER"] = BuildHeaderComment(Path.GetFileName(relativePath), request)
        };
        return new GeneratedCodeFile
        {
            FileName = Path.GetFileName(relativePath),
            RelativePath = relativePath,
            Content = _templateEngine.Render(source, tokens, existingBlocks),
            Category = "integrated-sample"
        };
    }

    /// <summary>
    /// Picks the override template by family name. For example, family STM32H7 reads
    /// "bsp_override/STM32H7.h.template" and writes "bsp_override/bsp_target_&lt;Target&gt;.h".
    /// Returns null and adds a warning when that template is absent.
    /// </summary>
    private GeneratedCodeFile? RenderTemplate(
        string templateRoot,
        IntegratedSampleConfig request,
        IReadOnlyDictionary<string, string> existingTokens,
        IReadOnlyDictionary<string, bool> existingBlocks,
        List<string> warnings)
    {
        BootloaderTargetFamily family = request.Profile.Family;
        string baseName = family.ToString();
        string override_ = $"bsp_override/{baseName}.h";

        string overrideFile = Path.Combine(templateRoot, override_.Replace('/', Path.DirectorySeparatorChar) + ".template");
        if (!File.Exists(overrideFile))
        {
            warnings.Add($"No BSP override template for {baseName}; using fallback template.");
            return null;
        }

        string source = File.ReadAllText(overrideFile);
        string relativePath = $"bsp_override/bsp_target_{request.Target}.h";
        Dictionary<string, string> tokens = new(existingTokens.ToDictionary(pair => pair.Key, pair => pair.Value), StringComparer.Ordinal)
        {
            ["IFX_BSP_TARGET_HEADER"] = BuildHeaderComment($"bsp_target_{request.Target}.h", request)
        };

        return new GeneratedCodeFile
        {
            FileName = $"bsp_target_{request.Target}.h",
            RelativePath = relativePath,
            Content = _templateEngine.Render(source, tokens, existingBlocks),
            Category = "integrated-sample"
        };
    }

    /// <summary>
    /// Every token is a string. Addresses use Hex, which pads to eight digits, and sizes and IDs
    /// use CompactHex. For example, start 0x00010000 plus size 0x00070000 gives
    /// FLASH_APPLICATION_END "0x00080000". The metadata and artifact bases are set to that same end
    /// address. GENERATED_AT is the current UTC time in round-trip format, so two renders of the
    /// same request differ in that token.
    /// </summary>
    private static Dictionary<string, string> BuildTemplateTokens(IntegratedSampleConfig request)
    {
        BootloaderTargetProfile profile = request.Profile;
        BootloaderConfig bootloader = request.Bootloader;
        // The application end is computed the same way in BuildIntegratedConfigEnv, so the
        // rendered templates and the env file agree.
        uint applicationEnd = bootloader.ApplicationStartAddress + bootloader.ApplicationSize;

        return new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["TOOL_NAME"] = ToolIdentity.DisplayName,
            ["GENERATED_AT"] = DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture),
            ["TARGET_ENUM"] = request.Target.ToString(),
            ["TARGET_DISPLAY_NAME"] = profile.DisplayName,
            ["TARGET_VENDOR"] = profile.Vendor,
            ["TARGET_CORE"] = profile.Core,
            ["TARGET_CAN_PERIPHERAL"] = profile.CanPeripheral,
            ["TARGET_FAMILY"] = profile.Family.ToString(),
            ["TARGET_FAMILY_MACRO"] = profile.FamilyMacro,
            ["INTEGRATED_SAMPLE_NAME"] = $"Iboot_{request.Target}",
            ["BOOTLOADER_VERSION"] = bootloader.BootloaderVersion,

            ["FLASH_BASE"] = Hex(profile.FlashBaseAddress),
            ["FLASH_TOTAL_SIZE"] = CompactHex(profile.FlashTotalSize),
            ["FLASH_BOOTLOADER_SIZE"] = CompactHex(bootloader.BootloaderSize),
            ["FLASH_APPLICATION_BASE"] = Hex(bootloader.ApplicationStartAddress),
            ["FLASH_APPLICATION_SIZE"] = CompactHex(bootloader.ApplicationSize),
            ["FLASH_APPLICATION_END"] = Hex(applicationEnd),
            ["METADATA_BLOCK_BASE"] = Hex(applicationEnd),
            ["ARTIFACT_REGION_BASE"] = Hex(applicationEnd),
            ["FLASH_ERASE_BLOCK_SIZE"] = CompactHex(profile.EraseBlockSize),
            ["RAM_BASE"] = Hex(profile.RamBaseAddress),
            ["RAM_SIZE"] = CompactHex(profile.RamSize),
            ["RAM_END"] = Hex(profile.RamBaseAddress + profile.RamSize),
            ["STACK_SIZE"] = CompactHex(profile.StackSize),
            ["CORE_CLOCK_HZ"] = profile.CoreClockHz.ToString(CultureInfo.InvariantCulture),

            ["PROGRAM_PAGE_SIZE"] = CompactHex(profile.EraseBlockSize),
            ["WRITE_BLOCK_SIZE"] = profile.WriteBlockSize.ToString(CultureInfo.InvariantCulture),
            ["CAN_CHANNEL"] = bootloader.CanChannel.ToString(CultureInfo.InvariantCulture),
            ["CAN_BAUDRATE"] = bootloader.CanBaudrate.ToString(CultureInfo.InvariantCulture),
            ["UDS_RX_ID"] = CompactHex(bootloader.CanUdsRxId),
            ["UDS_TX_ID"] = CompactHex(bootloader.CanUdsTxId),
            ["UDS_FUNCTIONAL_ID"] = CompactHex(bootloader.CanUdsFunctionalId),
            ["MAX_TRANSFER_BLOCK_LENGTH"] = bootloader.MaxTransferBlockLength.ToString(CultureInfo.InvariantCulture),
            ["BOOT_TIMEOUT_MS"] = bootloader.BootTimeoutMs.ToString(CultureInfo.InvariantCulture),
            ["CPU_ARCH_FLAGS"] = profile.CpuArchFlags,

            ["DRIVER_FOLDER"] = request.McuFolderName,
            ["DRIVERS_ROOT"] = request.McuDriversRoot.Replace('\\', '/')
        };
    }

    /// <summary>
    /// Flags for the template renderer's conditional blocks, keyed with ordinal keys. At most one
    /// HAS_&lt;family&gt; flag is true. HAS_DFLASH is true for S32K1, S32K3 and STM32H7, and
    /// HAS_EEPROM for MPC57 only. HAS_SFLASH is true for AT32UC3 only, and a family outside these
    /// five sets all family flags false.
    /// </summary>
    private static Dictionary<string, bool> BuildTemplateBlocks(IntegratedSampleConfig request)
    {
        BootloaderTargetProfile profile = request.Profile;
        return new Dictionary<string, bool>(StringComparer.Ordinal)
        {
            ["HAS_FDCAN"] = profile.SupportsCanFd,
            ["HAS_S32K1"] = profile.Family == BootloaderTargetFamily.S32K1,
            ["HAS_S32K3"] = profile.Family == BootloaderTargetFamily.S32K3,
            ["HAS_MPC57"] = profile.Family == BootloaderTargetFamily.MPC57,
            ["HAS_STM32H7"] = profile.Family == BootloaderTargetFamily.STM32H7,
            ["HAS_AT32UC3"] = profile.Family == BootloaderTargetFamily.AT32UC3,
            ["HAS_DFLASH"] = profile.Family is BootloaderTargetFamily.S32K1 or BootloaderTargetFamily.S32K3 or BootloaderTargetFamily.STM32H7,
            ["HAS_EEPROM"] = profile.Family == BootloaderTargetFamily.MPC57,
            ["HAS_SFLASH"] = profile.Family == BootloaderTargetFamily.AT32UC3
        };
    }

    /// <summary>
    /// Writes key=value lines and '#' comment lines. The target and family use their enum names.
    /// IBOOT_DRIVER_FOLDER comes from BuildMcuFolder, so unlisted families give "Generic".
    /// FLASH_BASE and PFLASH_BASE both hold the profile's flash base.
    /// </summary>
    private static string BuildIntegratedConfigEnv(IntegratedSampleConfig request)
    {
        BootloaderTargetProfile profile = request.Profile;
        BootloaderConfig bootloader = request.Bootloader;
        uint applicationEnd = bootloader.ApplicationStartAddress + bootloader.ApplicationSize;
        StringBuilder builder = new();
        builder.AppendLine("IFX_BSP_CONFIG_VERSION=1");
        builder.AppendLine("IFX_BSP_OWNER=apply_only");
        builder.AppendLine($"IFX_BSP_TARGET={request.Target}");
        builder.AppendLine($"IFX_BSP_FAMILY={profile.Family}");
        builder.AppendLine($"IFX_BSP_CORE={profile.Core}");
        builder.AppendLine($"IBOOT_DRIVER_FOLDER={BuildMcuFolder(profile.Family)}");
        builder.AppendLine($"IFX_BSP_GENERATED_TARGET_ENUM={request.Target}");
        builder.AppendLine("#");
        builder.AppendLine("# Flash layout");
        builder.AppendLine($"FLASH_BASE={Hex(profile.FlashBaseAddress)}");
        builder.AppendLine($"PFLASH_BASE={Hex(profile.FlashBaseAddress)}");
        builder.AppendLine($"BOOTLOADER_SIZE={CompactHex(bootloader.BootloaderSize)}");
        builder.AppendLine($"APPLICATION_BASE={Hex(bootloader.ApplicationStartAddress)}");
        builder.AppendLine($"APPLICATION_SIZE={CompactHex(bootloader.ApplicationSize)}");
        builder.AppendLine($"APPLICATION_END={Hex(applicationEnd)}");
        builder.AppendLine("#");
        builder.AppendLine("# CAN and UDS settings");
        builder.AppendLine("# are taken from the bootloader");
        builder.AppendLine("# configuration file.");
        builder.AppendLine("#");

        return builder.ToString();
    }

    /// <summary>
    /// Produces C preprocessor text. Most defines are fixed at 0u whatever the profile holds, and
    /// only the target name and one family-specific line change. For example, S32K1 adds the
    /// autobaud clock define, and STM32H7 adds FLASH_BANK1_BASE.
    /// </summary>
    private static string BuildTargetHeader(IntegratedSampleConfig request)
    {
        BootloaderTargetFamily family = request.Profile.Family;

        StringBuilder builder = new();
        builder.AppendLine($"#define IFX_BOOTLOADER_TARGET {request.Target}");
        builder.AppendLine();
        builder.AppendLine("#include \"Mcal.h\"");
        builder.AppendLine("#include \"Mcu.h\"");
        builder.AppendLine("#include \"IntCtrl.h\"");
        builder.AppendLine();
        builder.AppendLine("#define CPU_CORE_FREQUENCY_HZ 0u");
        builder.AppendLine("#define CPU_ARCH_FLAGS 0u");
        builder.AppendLine("#define BOOT_FLASH_BASE_1 0u");
        builder.AppendLine($"#define LINKER_TARGET_ENUM    {request.Target}");
        builder.AppendLine("#define BOOT_RAM_BASE_1 0u");
        builder.AppendLine("#define BOOT_RAM_SIZE_1 0u");
        builder.AppendLine();
        builder.AppendLine("boolean Flash_DriverSectorErasedCheck(uint32 address, uint32 size);");
        builder.AppendLine();

        string content = family switch
        {
            BootloaderTargetFamily.S32K1 => "#define BOOT_CAN_AUTOBAUD_CLOCK_FREQUENCY CPU_CORE_FREQUENCY_HZ",
            BootloaderTargetFamily.S32K3 => "#define BOOT_DEBUG_TARGET_IMAGE_START_ADDR 0u",
            BootloaderTargetFamily.MPC57 => "#define FLASH_LOW_ADDR_BASE 0u",
            BootloaderTargetFamily.STM32H7 => "#define FLASH_BANK1_BASE 0u",
            BootloaderTargetFamily.AT32UC3 => "#define WP_SECTOR_UNLOCK 0x08",
            _ => "/* TODO: per-target flash and timing tokens */"
        };
        builder.AppendLine(content);
        builder.AppendLine();
        // The stack pointer macro is written in terms of BOOT_RAM_BASE_1 and BOOT_RAM_SIZE_1, so
        // it needs those defines written above it.
        builder.AppendLine("#define TARGET_INITIAL_MSP_STACK_POINTER ((uint32)(BOOT_RAM_BASE_1 + BOOT_RAM_SIZE_1))");
        builder.AppendLine("#define BOOT_EXIT_APPLICATION_CAN_REQUEST_ID ((uint32)0xFFFFFFFFu)");
        builder.AppendLine("#include \"Boot_Run.h\"");
        builder.AppendLine("#include \"Boot_Communication.h\"");
        builder.AppendLine("#define BOOT_EXIT_APPLICATION_CAN_REQUEST_ID ((uint32)0xFFFFFFFFu)");

        return builder.ToString();
    }

    /// <summary>
    /// Maps each of the five known families to a folder name equal to its enum name. Any other
    /// value maps to "Generic".
    /// </summary>
    private static string BuildMcuFolder(BootloaderTargetFamily family)
    {
        return family switch
        {
            BootloaderTargetFamily.S32K1 => "S32K1",
            BootloaderTargetFamily.S32K3 => "S32K3",
            BootloaderTargetFamily.MPC57 => "MPC57",
            BootloaderTargetFamily.STM32H7 => "STM32H7",
            BootloaderTargetFamily.AT32UC3 => "AT32UC3",
            _ => "Generic"
        };
    }

    /// <summary>
    /// Returns a Doxygen-style block comment with no trailing newline, so the template decides what
    /// follows the IFX_BSP_TARGET_HEADER token.
    /// </summary>
    private static string BuildHeaderComment(string fileName, IntegratedSampleConfig request)
    {
        StringBuilder builder = new();
        builder.AppendLine("/**");
        builder.AppendLine($" * @file    {fileName}");
        builder.AppendLine($" * @brief   Generated for {request.Profile.DisplayName}.");
        builder.AppendLine(" *");
        builder.AppendLine($" * @details Target {request.Profile.DisplayName}, core {request.Profile.Core}.");
        builder.AppendLine(" *");
        builder.AppendLine(" * This file is generated.");
        builder.AppendLine(" * Changes are overwritten on regeneration.");
        builder.Append(" */");
        return builder.ToString();
    }

    /// <summary>
    /// Hex pads to eight upper-case digits, so 0x8000 gives "0x00008000", while CompactHex gives
    /// "0x8000". Zero gives "0x00000000" and "0x0".
    /// </summary>
    private static string Hex(uint value) => $"0x{value:X8}";
    private static string CompactHex(uint value) => "0x" + value.ToString("X", CultureInfo.InvariantCulture);
}
