/*
 * Turns a generation plan into conversion jobs for one ECU target. The per-ECU modes yield a
 * received subset, a transmitted subset or both for that ECU. Full-network mode, or a blank ECU
 * name, yields one job for the whole filtered database instead. The method is a lazy iterator, so
 * job folders are created only while a caller enumerates it; the pipeline does this with ToList.
 */
using App.Localization;
using PrivoTro.Conversion;
using PrivoTro.Models;

namespace Configuration;

internal sealed class DbcFileProducer
{
    public IEnumerable<ConversionJob> CreateOutputs(GenerationPlan plan, CodeGenerationOptions options, string workRoot, string outputRoot, string? ecuNodeName)
    {
        string databaseName = DatabaseFilters.GetDatabaseName(plan.FilteredDatabase, options);
        string databaseLabel = DatabaseFilters.ToIdentifier(databaseName, options);
        // A null ECU name becomes empty here. That makes every mode guard below fail, so control
        // falls through to the single whole-database job.
        string ecuName = ecuNodeName?.Trim() ?? string.Empty;

        switch (plan.Mode)
        {
            case CodeGenerationMode.RxOnly when !string.IsNullOrWhiteSpace(ecuName):
                // A subset with no messages produces no job. An RxOnly run for an ECU that
                // receives nothing therefore yields an empty sequence.
                if (TryCreateJob(DatabaseSelector.SelectReceived(plan.FilteredDatabase, ecuName), workRoot, outputRoot, StringTable.hov(), databaseName + StringTable.how(), StringTable.hox(), databaseLabel, ecuName, out ConversionJob rxJob))
                {
                    yield return rxJob;
                }

                yield break;
            case CodeGenerationMode.TxOnly when !string.IsNullOrWhiteSpace(ecuName):
                if (TryCreateJob(DatabaseSelector.SelectTransmitted(plan.FilteredDatabase, ecuName), workRoot, outputRoot, StringTable.hoy(), databaseName + StringTable.hoz(), StringTable.hpa(), databaseLabel, ecuName, out ConversionJob txJob))
                {
                    yield return txJob;
                }

                yield break;
            // In split mode each half is tried on its own. For example, an ECU that transmits but
            // receives nothing yields only the transmit job, and if both subsets are empty nothing
            // is yielded.
            case CodeGenerationMode.RxAndTxSplit when !string.IsNullOrWhiteSpace(ecuName):
                if (TryCreateJob(DatabaseSelector.SelectReceived(plan.FilteredDatabase, ecuName), workRoot, outputRoot, StringTable.hov(), databaseName + StringTable.how(), StringTable.hox(), databaseLabel, ecuName, out ConversionJob splitRxJob))
                {
                    yield return splitRxJob;
                }

                if (TryCreateJob(DatabaseSelector.SelectTransmitted(plan.FilteredDatabase, ecuName), workRoot, outputRoot, StringTable.hoy(), databaseName + StringTable.hoz(), StringTable.hpa(), databaseLabel, ecuName, out ConversionJob splitTxJob))
                {
                    yield return splitTxJob;
                }

                // Breaking here keeps the per-ECU modes from also producing the whole-database job
                // below.
                yield break;
        }

        // Reached for FullNetwork, for any mode without a matching case, and for per-ECU modes
        // with a blank ECU name. The job carries no ECU node name.
        yield return CreateJob(NetworkDatabaseSnapshot.FromDatabase(plan.FilteredDatabase).ToDatabase(), workRoot, outputRoot, StringTable.hic(), databaseName, databaseName + StringTable.frl(), databaseLabel, null);
    }

    private static bool TryCreateJob(
        NetworkDatabase database,
        string workRoot,
        string outputRoot,
        string category,
        string databaseName,
        string dbcFileName,
        string dbcLabel,
        string? ecuNodeName,
        out ConversionJob job)
    {
        // The out parameter must be assigned on the false path too; callers only read it when true
        // is returned.
        job = null!;
        // A database with zero messages is treated as nothing to convert rather than an error. The
        // pipeline decides whether an empty result is fatal.
        if (database.Messages.Count == 0)
        {
            return false;
        }

        job = CreateJob(database, workRoot, outputRoot, category, databaseName, dbcFileName, dbcLabel, ecuNodeName);
        return true;
    }

    /// <summary>
    /// Creates the job folders under the given roots, grouped by category, before building the job.
    /// </summary>
    private static ConversionJob CreateJob(
        NetworkDatabase database,
        string workRoot,
        string outputRoot,
        string category,
        string databaseName,
        string dbcFileName,
        string dbcLabel,
        string? ecuNodeName)
    {
        string workDirectory = Path.Combine(workRoot, category, StringTable.fwf());
        string outputDirectory = Path.Combine(outputRoot, category);

        // CreateDirectory succeeds when the folder already exists, so repeated jobs in the same
        // category reuse it.
        Directory.CreateDirectory(workDirectory);
        Directory.CreateDirectory(outputDirectory);

        return new ConversionJob
        {
            Database = database,
            Category = category,
            DatabaseName = databaseName,
            DbcFileName = dbcFileName,
            DbcLabel = dbcLabel,
            WorkDirectory = workRoot,
            OutputDirectory = outputDirectory,
            EcuNodeName = ecuNodeName,
        };
    }
}
