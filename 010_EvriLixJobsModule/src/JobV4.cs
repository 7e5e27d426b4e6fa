/*
 * Base for V4 jobs: Status is not stored but derived on each read from the success flag, the pause
 * and cancel flags and the failure. Each change to these goes out through a behavior subject,
 * which replays the current job to new subscribers. Cancellation combines a caller's token with
 * the job's own source, and setting IsDoneProcessing disposes both sources and completes the
 * stream.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.JobsModule;

internal abstract class JobV4 : IJob<JobV4>
{
    protected readonly BehaviorSubject<JobV4> Subject;
    private readonly CancellationTokenSource _linkedTokenSource;
    private readonly CancellationTokenSource _cancellationTokenSource = new();
    private bool _isSuccessful;
    private Exception? _failure;
    private bool _isDoneProcessing;

    protected JobV4(CancellationToken ct)
    {
        Subject = new BehaviorSubject<JobV4>(this);
        // The linked token fires when either the caller's token or the job's own source is
        // cancelled; Pause and Cancel trip only the own source.
        _linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(ct, _cancellationTokenSource.Token);
        CancellationToken = _linkedTokenSource.Token;
    }

    public Guid Id { get; } = Guid.NewGuid();

    public DateTime CreationTime { get; } = DateTime.Now;

    /// <summary>
    /// Defaults to an observable that never emits, so subscribing before a real progress source is
    /// assigned yields nothing.
    /// </summary>
    public Observable<double> ProgressObservable { get; set; } = Observable.Never<double>();

    public required string FileSystemPath { get; init; }

    public Usn Usn { get; init; }

    public bool IsSuccessful
    {
        get => _isSuccessful;
        set
        {
            _isSuccessful = value;
            NotifyChange();
        }
    }

    public Exception? Failure
    {
        get => _failure;
        set
        {
            _failure = value;
            NotifyChange();
        }
    }

    public bool NeedsReReconciliation { get; set; }

    public CancellationToken CancellationToken { get; }

    public bool IsPaused { get; private set; }

    public bool IsCancelled { get; private set; }

    /// <summary>
    /// Checked in a fixed order: a successful job reads Finished even if paused, and a paused job
    /// reads Paused even when its failure is the cancellation exception for this token.
    /// </summary>
    public JobStatus Status
    {
        get
        {
            if (IsSuccessful)
            {
                return JobStatus.Finished;
            }

            if (IsPaused)
            {
                return JobStatus.Paused;
            }

            if (IsCancelled || (Failure != null && Failure.IsCancellationException(CancellationToken)))
            {
                return JobStatus.Cancelled;
            }

            if (Failure != null)
            {
                return JobStatus.Failed;
            }

            return JobStatus.Pending;
        }
    }

    public bool IsDoneProcessing
    {
        get => _isDoneProcessing;
        set
        {
            // A false assignment is dropped, so the flag only moves from false to true.
            if (!value)
            {
                return;
            }

            _isDoneProcessing = value;

            _cancellationTokenSource.Dispose();
            _linkedTokenSource.Dispose();
            NotifyChange();
            CompleteObserving();
        }
    }

    public abstract JobType Type { get; }

    public async ValueTask Pause()
    {
        IsPaused = true;
        await _cancellationTokenSource.CancelAsync();
        NotifyChange();
    }

    public async ValueTask Cancel()
    {
        IsCancelled = true;
        await _cancellationTokenSource.CancelAsync();
        NotifyChange();
    }

    public Observable<JobV4> AsObservable()
    {
        return Subject.AsObservable();
    }

    public void NotifyChange()
    {
        Subject.OnNext(this);
    }

    private void CompleteObserving()
    {
        Subject.OnCompleted();
    }
}
