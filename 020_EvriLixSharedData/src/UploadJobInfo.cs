/*
 * Upload job record with a size and a file flag. Progress is relayed into a subject that starts at
 * 0 for CurrentProgress, while the status stream is passed through as given.
 */
using R3;

namespace EvriLix.Shared.Data;

public class UploadJobInfo : JobInfo, IDisposable, IJobInfoWithCurrentProgress
{
    public override JobType Type => JobType.Upload;
    public required bool IsFile { get; init; }
    public required long Size { get; init; }
    public required Observable<double> UploadProgress
    {
        get => _uploadProgress;
        // SerialDisposable keeps this subscription so that Dispose can end it after completing the
        // subject.
        init => _subscription.Disposable = value.Subscribe(_uploadProgress.AsObserver());
    }

    public required Observable<UploadJobStatus> UploadStatus { get; set; }

    public double CurrentProgress => _uploadProgress.Value;
    private readonly BehaviorSubject<double> _uploadProgress = new(0);
    private readonly SerialDisposable _subscription = new();

    public void Dispose()
    {
        _uploadProgress.OnCompleted();
        _subscription.Dispose();
    }
}
