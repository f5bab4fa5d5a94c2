/*
 * Checks a database and the options before generation and builds the plan that the pipeline
 * iterates. Any failed check logs a reason and returns null instead of throwing. Null arguments
 * still throw.
 */
using App.Localization;
using Configuration;
using PrivoTro.Models;

namespace Generation;

internal sealed class GenerationPlanner : IGenerationPlanner
{
    public GenerationPlan? CreatePlan(
        NetworkDatabase database,
        CodeGenerationOptions options,
        IGenerationLog log)
    {
        ArgumentNullException.ThrowIfNull(database, StringTable.fkm());
        ArgumentNullException.ThrowIfNull(options, StringTable.hpb());
        ArgumentNullException.ThrowIfNull(log, StringTable.hom());

        // Limits are checked against the whole database, before unselected messages are filtered
        // out.
        int messageCount = DatabaseStatistics.CountNeurons(database);
        if (messageCount == 0)
        {
            log.Info(StringTable.hpc());
            return null;
        }

        // Free-version limits apply only when the build is a free version and the options do not
        // ask to ignore them.
        bool applyFreeLimits = GenerationLimits.FreeVersion && !options.IgnoreFreeVersionLimits;

        if (FreeVersionPolicy.ExceedsNeuronLimit(messageCount, applyFreeLimits))
        {
            log.Error(GenerationLimits.FormatNeuronLimitMessage(messageCount));
            return null;
        }

        IReadOnlyList<string> ecuNames = DatabaseStatistics.GetNodes(database);

        if (FreeVersionPolicy.ExceedsNodeLimit(ecuNames.Count, applyFreeLimits))
        {
            log.Error(StringTable.hpd());
            return null;
        }

        // Per-ECU modes need at least one node to target. FullNetwork passes this check even with
        // no nodes.
        if ((options.Mode == CodeGenerationMode.TxOnly ||
             options.Mode == CodeGenerationMode.RxOnly ||
             options.Mode == CodeGenerationMode.RxAndTxSplit) &&
            ecuNames.Count == 0)
        {
            log.Info(StringTable.hpe());
            return null;
        }

        NetworkDatabase filtered = DatabaseStatistics.KeepSelectedMessages(database);

        // This can fail even when the database has messages, if none of them is selected for
        // generation.
        if (filtered.Messages.Count == 0)
        {
            log.Info(StringTable.hpf());
            return null;
        }

        // FullNetwork gets one null target, meaning the whole network; other modes get one target
        // per node name.
        IReadOnlyList<string?> targets = options.Mode == CodeGenerationMode.FullNetwork
            ? [null]
            : ecuNames.Select(name => (string?)name).ToList();

        log.Info(StringTable.hpg() + filtered.Messages.Count + StringTable.flu() + ecuNames.Count + StringTable.hph());

        return new GenerationPlan
        {
            FilteredDatabase = filtered,
            SelectedEcuNames = ecuNames,
            EcuTargets = targets,
            Mode = options.Mode,
        };
    }
}
