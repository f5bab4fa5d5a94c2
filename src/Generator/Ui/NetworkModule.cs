/*
 * Plugs LIN configuration generation into the module framework by handing the session's network to
 * the generator whenever the base class requests output.
 */
using App.Dbc;
using App.Dialogs;
using App.Localization;
using Configuration;
using Generation;

namespace Generator.Ui
{
    internal sealed class NetworkModule : ModuleBase
    {
        private readonly NetworkSession _session;
        private readonly LinConfigGenerator _generator = new LinConfigGenerator();

        public NetworkModule(FileLogger logger, NetworkSession session)
            : base(logger)
        {
            _session = session;
        }

        public override string ModuleName => StringTable.NetworkModuleName();

        protected override string OutputSubfolderName => StringTable.NetworkOutputSubfolder();

        protected override GeneratedOutput GenerateOutput()
        {
            // The network is read at call time, so output reflects the last load or reset; the
            // second argument is passed as null.
            return _generator.Generate(_session.Network, null);
        }
    }
}
