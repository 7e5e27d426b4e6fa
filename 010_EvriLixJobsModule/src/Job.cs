/*
 * Base for V3 jobs: each instance gets a fresh id, a creation time and its own cancellation
 * source, and publishes itself through a behavior subject. Pause and Cancel set the status and
 * trip the token, and only the first of them has any effect. FinishWithStatus sets the final
 * status, disposes the source, pushes one last notification and completes the stream.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.JobsModule;

public abstract class Job : IJob<Job>
{
    private readonly CancellationTokenSource _cancellationTokenSource = new();

    private volatile bool _isFinished;

    protected readonly BehaviorSubject<Job> Subject;

    protected Job()
    {
        // The subject starts with this job, so any new subscriber gets the current job at once.
        Subject = new BehaviorSubject<Job>(this);
        CancellationToken = _cancellationTokenSource.Token;
    }

    public Guid Id { get; } = Guid.NewGuid();

    public DateTime CreationTime { get; } = DateTime.Now;

    public required Guid FileId { get; init; }

    public required Guid LockerId { get; init; }

    public required string Path { get; init; }

    public bool IsInitiatedByUser { get; init; }

    public Exception Failure { get; set; }

    public CancellationToken CancellationToken { get; }

    public JobStatus Status { get; set; }

    public abstract JobType Type { get; }

    /// <summary>
    /// The flag and status are set before the final OnNext, and completion comes last, so
    /// subscribers see the finished state before the stream ends.
    /// </summary>
    public void FinishWithStatus(JobStatus status)
    {
        Status = status;
        _isFinished = true;
        // The source is disposed here; Pause or Cancel after finishing are ignored.
        _cancellationTokenSource.Dispose();
        NotifyChange();
        CompleteObserving();
    }

    public async Task Pause()
    {
        if (_isFinished || _cancellationTokenSource.IsCancellationRequested)
        {
            return;
        }

        Status = JobStatus.Paused;
        await _cancellationTokenSource.CancelAsync();
        NotifyChange();
    }

    public async Task Cancel()
    {
        if (_isFinished || _cancellationTokenSource.IsCancellationRequested)
        {
            return;
        }

        Status = JobStatus.Cancelled;
        await _cancellationTokenSource.CancelAsync();
        NotifyChange();
    }

    public void NotifyChange()
    {
        Subject.OnNext(this);
    }

    private void CompleteObserving()
    {
        Subject.OnCompleted();
    }

    public Observable<Job> AsObservable()
    {
        return Subject.AsObservable();
    }
}
