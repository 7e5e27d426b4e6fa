/*
 * Shared limits, timings, database file name and link options used across the jobs module.
 */
namespace EvriLix.JobsModule;

using static System.TimeSpan;
using System.Threading.Tasks.Dataflow;

internal static class JobConstants
{
    internal const int SINGLE_FILE_PART_MAX_SIZE = 10485760;
    internal const string DB_NAME = "jobs.db";
    public const int JOB_BATCH_MAX_SIZE = 100;
    public const int MAX_DELETE_BATCH_SIZE = 200;
    public static readonly TimeSpan JOB_AGGREGATE_THRESHOLD = FromMilliseconds(500);
    /// <summary>
    /// PropagateCompletion passes completion or a fault from a source block on to every block
    /// linked with these options.
    /// </summary>
    public static readonly DataflowLinkOptions LINK_OPTIONS = new DataflowLinkOptions { PropagateCompletion = true };

    public const int RECONCILIATIONS_SKIPPED_AFTER_FAIL = 18;
    public const int RECONCILIATIONS_FAILED_BEFORE_THROTTLING = 3;
    public static TimeSpan RECONCILIATION_INTERVAL = FromMinutes(10);
}
