/*
 * Base for V4 jobs, whose cancellation token fires when either the caller's token or the job's own
 * Pause or Cancel does. Status is not stored but derived from the success, pause, cancel and
 * failure flags, and setting IsSuccessful or Failure republishes the job to observers. Setting
 * IsDoneProcessing to true ends the job: both token sources are disposed and the observable
 * completes.
 */
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared.Core.Extensions.Exceptions;
using EvriLix.Shared.Data;
using R3;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.JobsModule.Models.Jobs.V4;

internal abstract class JobV4 : IJob<JobV4>
{
    private readonly CancellationTokenSource _cancellationTokenSource = new();
    private readonly CancellationTokenSource _linkedTokenSource;

    protected readonly BehaviorSubject<JobV4> Subject;

    public Guid Id { get; } = Guid.NewGuid();
    public required string FileSystemPath { get; init; }
    public Usn Usn { get; init; }
    public DateTime CreationTime { get; } = DateTime.Now;
    public Observable<double> ProgressObservable { get; set; } = Observable.Never<double>();

    private bool _isSuccessful;
    public bool IsSuccessful
    {
        get => _isSuccessful;
        set
        {
            _isSuccessful = value;
            NotifyChange();
        }
    }

    private Exception? _failure;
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
    public abstract JobType Type { get; }
    public CancellationToken CancellationToken { get; }
    public bool IsPaused { get; private set; }
    public bool IsCancelled { get; private set; }

    public JobStatus Status
    {
        get
        {
            if (IsSuccessful)
            {
                return JobStatus.Done;
            }

            if (IsPaused)
            {
                return JobStatus.Paused;
            }

            // Order gives precedence: a successful job stays Done, and a job paused then cancelled
            // still reports Paused. A failure that IsCancellationException judges a cancellation
            // for this token, such as one caused by the caller's token, reports Canceled even when
            // Cancel was never called.
            if (IsCancelled || Failure?.IsCancellationException(CancellationToken) == true)
            {
                return JobStatus.Canceled;
            }

            return Failure is not null ? JobStatus.Failed : JobStatus.NotStarted;
        }
    }

    private bool _isDoneProcessing;
    public bool IsDoneProcessing
    {
        get => _isDoneProcessing;
        set
        {
            if (!value)
            {
                // Clearing is ignored, so the done state is one-way.
                return;
            }

            _isDoneProcessing = value;

            // After disposal, Pause and Cancel must not be called, since they cancel the disposed
            // source without any guard.
            _cancellationTokenSource.Dispose();
            _linkedTokenSource.Dispose();
            NotifyChange();
            CompleteObserving();
        }
    }

    protected JobV4(CancellationToken ct)
    {
        Subject = new BehaviorSubject<JobV4>(this);
        _linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(ct, _cancellationTokenSource.Token);
        CancellationToken = _linkedTokenSource.Token;
    }

    public async ValueTask Pause()
    {
        IsPaused = true;

        // Unlike Job, neither Pause nor Cancel checks prior state, so both flags can end up set.
        await _cancellationTokenSource.CancelAsync();
        NotifyChange();
    }

    public async ValueTask Cancel()
    {
        IsCancelled = true;

        await _cancellationTokenSource.CancelAsync();
        NotifyChange();
    }

    public Observable<JobV4> AsObservable() => Subject.AsObservable();

    public void NotifyChange() => Subject.OnNext(this);

    private void CompleteObserving() => Subject.OnCompleted();
}
