/*
 * Job record for an update, holding file, move and content-changed flags and a size. The given
 * progress stream feeds a subject that starts at 0 and backs CurrentProgress.
 */
using R3;

namespace EvriLix.Shared.Data;

public class UpdateJobInfo : JobInfo, IJobInfoWithCurrentProgress, IDisposable
{
    public override JobType Type => JobType.Update;
    public required bool IsFile { get; init; }
    public required long Size { get; init; }
    public required bool IsMove { get; init; }
    public required bool IsContentChanged { get; init; }
    public required Observable<double> UpdateProgress
    {
        get => _updateProgress;
        init => value.Subscribe(_updateProgress.AsObserver());
    }

    public double CurrentProgress => _updateProgress.Value;
    private readonly BehaviorSubject<double> _updateProgress = new(0);

    public void Dispose()
    {
        // Completing the subject ends the stream for anyone observing UpdateProgress.
        _updateProgress.OnCompleted();
    }
}
