/*
 * Holds one download's requested byte range, callback info, resolved tree file and URL, and live
 * progress starting at zero.
 */
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.JobsModule;

public class DownloadJob : Job
{
    public BehaviorSubject<double> DownloadProgress { get; } = new(0);

    public required CallbackInfo CallbackInfo { get; init; }

    public required long Size { get; init; }

    public required long RequiredFileOffset { get; init; }

    public required long RequiredLength { get; init; }

    public FileTreeFile TreeFile { get; set; }

    public string DownloadUrl { get; set; }

    /// <summary>
    /// Each call of the returned function reads the progress current at that moment, not a snapshot
    /// taken when the delegate was fetched.
    /// </summary>
    public Func<double> ProgressDelegate => () => DownloadProgress.Value;

    /// <summary>
    /// A null DownloadUrl means permission is still awaited; any set URL means the job waits on the
    /// server.
    /// </summary>
    public DownloadJobStatus DownloadStatus =>
         this.DownloadUrl is null
        ? DownloadJobStatus.WaitingForDownloadPermission
        : DownloadJobStatus.WaitingForDownloadFromServer;

    public override JobType Type => JobType.Download;
}
