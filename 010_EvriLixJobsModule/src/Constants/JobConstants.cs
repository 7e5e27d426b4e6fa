using System.Threading.Tasks.Dataflow;

namespace EvriLix.JobsModule.Constants;

internal static class JobConstants
{
    /// <summary>
    /// The limit for the maximum part size for uploading a file in a single part.
    /// </summary>
    internal const int SINGLE_FILE_PART_MAX_SIZE = 10 * 1024 * 1024;

    internal const string DB_NAME = "jobs.db";
    public const int JOB_BATCH_MAX_SIZE = 100;

    public static readonly TimeSpan JOB_AGGREGATE_THRESHOLD = TimeSpan.FromMilliseconds(500);

    /// <summary>
    /// Completion and faults flow down every link made with these options.
    /// </summary>
    public static readonly DataflowLinkOptions LINK_OPTIONS = new()
    {
        PropagateCompletion = true
    };

    public static TimeSpan RECONCILIATION_INTERVAL = TimeSpan.FromMinutes(10);

    public const int MAX_DELETE_BATCH_SIZE = 200;
    
    /// <summary>
    /// 18 runs at the 10-minute interval make 180 minutes.
    /// </summary>
    public const int RECONCILIATIONS_SKIPPED_AFTER_FAIL = 18; // 3 hours
    public const int RECONCILIATIONS_FAILED_BEFORE_THROTTLING = 3;
}
