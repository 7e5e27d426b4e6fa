/*
 * Base type for jobs: gives each a fresh Id and creation time, a cancellation token for the
 * worker, and an observable of the job's state. Pause and Cancel set Status and request
 * cancellation. FinishWithStatus records the final status, notifies observers and completes the
 * stream, after which pause and cancel requests are ignored.
 */
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared.Data;
using R3;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.JobsModule.Models.Jobs;

public abstract class Job : IJob<Job>
{
    private readonly CancellationTokenSource _cancellationTokenSource = new();

    private volatile bool _isFinished;

    /// <summary>
    /// Seeded with this job, so a new subscriber gets the current state at once.
    /// </summary>
    protected readonly BehaviorSubject<Job> Subject;

    public Guid Id { get; } = Guid.NewGuid();
    public required Guid FileId { get; init; }
    public required Guid LockerId { get; init; }
    public required string Path { get; init; }
    public DateTime CreationTime { get; } = DateTime.Now;
    public bool IsInitiatedByUser { get; init; }

    public Exception? Failure { get; set; }
    public abstract JobType Type { get; }
    public CancellationToken CancellationToken { get; }
    public JobStatus Status { get; set; } = JobStatus.NotStarted;

    protected Job()
    {
        Subject = new BehaviorSubject<Job>(this);
        CancellationToken = _cancellationTokenSource.Token;
    }

    public void FinishWithStatus(JobStatus status)
    {
        Status = status;
        _isFinished = true;

        // Setting _isFinished first makes later Pause or Cancel calls return before touching the
        // disposed source; completing the stream afterwards is what releases requests postponed on
        // this job.
        _cancellationTokenSource.Dispose();
        NotifyChange();
        CompleteObserving();
    }

    public async Task Pause()
    {
        // Only the first of Pause or Cancel takes effect: once cancellation is requested, the
        // other returns without changing Status.
        if (_isFinished || _cancellationTokenSource.IsCancellationRequested) return;

        Status = JobStatus.Paused;
        await _cancellationTokenSource.CancelAsync();

        NotifyChange();
    }

    public async Task Cancel()
    {
        if (_isFinished || _cancellationTokenSource.IsCancellationRequested) return;

        Status = JobStatus.Canceled;
        await _cancellationTokenSource.CancelAsync();

        NotifyChange();
    }

    public void NotifyChange() => Subject.OnNext(this);

    private void CompleteObserving() => Subject.OnCompleted();
    public Observable<Job> AsObservable() => Subject.AsObservable();
}
