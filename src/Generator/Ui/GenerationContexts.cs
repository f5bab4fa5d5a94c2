/*
 * Binds the NvM, EcuM, BswM and Nm modules to ModuleBase in one pattern. Each holds its
 * configuration, starting from that type's CreateDefault, together with a single generator, and
 * gives the module and its output subfolder the same name. GenerateOutput hands the generator
 * whichever Config is current at that call, so a page that assigns a new Config generates from it.
 */
using App.Dialogs;
using Configuration;
using Generation;
using PrivoTro.Models.BswM;
using PrivoTro.Models.EcuM;
using PrivoTro.Models.Nm;
using PrivoTro.Models.NvM;

namespace Generator.Ui
{
    /// <summary>The NvM page's configuration and its generation.</summary>
    internal sealed class ConfigHolder(FileLogger logger) : ModuleBase(logger)
    {
        /// <summary>
        /// One generator per holder, reused by every generation run of this module.
        /// </summary>
        private readonly NvMConfigGenerator _generator = new();

        public NvMConfig Config { get; set; } = NvMConfig.CreateDefault();

        public override string ModuleName => "NvM";

        protected override string OutputSubfolderName => "NvM";

        protected override GeneratedOutput GenerateOutput() => _generator.Generate(Config);
    }

    /// <summary>The EcuM page's configuration and its generation.</summary>
    internal sealed class EcuMGenerationContext(FileLogger logger) : ModuleBase(logger)
    {
        private readonly EcuMConfigGenerator _generator = new();

        public EcuMConfig Config { get; set; } = EcuMConfig.CreateDefault();

        public override string ModuleName => "EcuM";

        protected override string OutputSubfolderName => "EcuM";

        protected override GeneratedOutput GenerateOutput() => _generator.Generate(Config);
    }

    /// <summary>The BswM page's configuration and its generation.</summary>
    internal sealed class BswMGenerationContext(FileLogger logger) : ModuleBase(logger)
    {
        private readonly BswMTemplateGenerator _generator = new();

        public BswMConfig Config { get; set; } = BswMConfig.CreateDefault();

        public override string ModuleName => "BswM";

        protected override string OutputSubfolderName => "BswM";

        protected override GeneratedOutput GenerateOutput() => _generator.Generate(Config);
    }

    /// <summary>The NM page's configuration and its generation.</summary>
    internal sealed class NmGenerationContext(FileLogger logger) : ModuleBase(logger)
    {
        private readonly NmConfigGenerator _generator = new();

        public NmConfig Config { get; set; } = NmConfig.CreateDefault();

        /// <summary>
        /// ModuleName and OutputSubfolderName are both "Nm" here, just as each of the other three
        /// modules uses one name for both.
        /// </summary>
        public override string ModuleName => "Nm";

        protected override string OutputSubfolderName => "Nm";

        protected override GeneratedOutput GenerateOutput() => _generator.Generate(Config);
    }
}
