/*
 * Tracks a download job's size and progress. The progress stream given at init is relayed into a
 * subject that starts at 0, so CurrentProgress reads the latest value.
 */
using R3;

namespace EvriLix.Shared.Data;

public class DownloadJobInfo : JobInfo, IJobInfoWithCurrentProgress, IDisposable
{
    public override JobType Type => JobType.Download;
    public required long Size { get; init; }
    public required Observable<double> DownloadProgress
    {
        get => _downloadProgress;
        // SerialDisposable holds this subscription so that Dispose can detach from the source
        // stream after completing the subject.
        init => _subscription.Disposable = value.Subscribe(_downloadProgress.AsObserver());
    }

    public double CurrentProgress => _downloadProgress.Value;
    private readonly BehaviorSubject<double> _downloadProgress = new(0);
    private readonly SerialDisposable _subscription = new();

    public void Dispose()
    {
        _downloadProgress.OnCompleted();
        _subscription.Dispose();
    }
}
