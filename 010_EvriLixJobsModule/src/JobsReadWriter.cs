/*
 * Keeps an observable list of JobInfo snapshots for one generation of jobs, plus live views of
 * that list filtered by status. AddJob subscribes to a job, and each emission either replaces the
 * entry with the same Id or is appended. After that, failed entries it supersedes are removed and
 * surplus terminal entries are trimmed. Status counters follow these changes and are reset by the
 * Clear methods. The list, the counters and the subscription map are changed while _guard is held,
 * either explicitly or through the synchronized subscription.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using ObservableCollections;
using R3;

namespace EvriLix.JobsModule;

internal partial class JobsReadWriter<TJob> : IJobsWriter<TJob>, IJobsReader
    where TJob : IJob<TJob>
{
    private const int RetainedPerFinishedStatus = 10;

    private readonly ObservableList<JobInfo> _jobs = new();
    private readonly object _guard = new();

    // _totalJobCount, _completedJobCount, _failedJobCount and _cancelledJobCount are
    // guarded by _guard.
    private int _totalJobCount;
    private int _completedJobCount;
    private int _failedJobCount;
    private int _cancelledJobCount;

    // Keyed by job id so completing item A disposes A's subscription, not the newest one.
    private readonly Dictionary<Guid, IDisposable> _subscriptions = new();

    public JobsReadWriter()
    {
        // Each view filters _jobs live, so an entry moves between views when its replacement
        // snapshot changes status; Cancelled entries appear in none of the four.
        var activeView = _jobs.CreateView(job => job);
        activeView.AttachFilter(job => job.Status == JobStatus.InProgress);
        ActiveJobs = activeView;

        var successfulView = _jobs.CreateView(job => job);
        successfulView.AttachFilter(job => job.Status == JobStatus.Success);
        SuccessfulJobs = successfulView;

        var pausedView = _jobs.CreateView(job => job);
        pausedView.AttachFilter(job => job.Status == JobStatus.Paused);
        PausedJobs = pausedView;

        var failedView = _jobs.CreateView(job => job);
        failedView.AttachFilter(job => job.Status == JobStatus.Failed);
        FailedJobs = failedView;
    }

    public IObservableCollection<JobInfo> Jobs => _jobs;
    public int TotalJobCount => _totalJobCount;
    public int CompletedJobCount => _completedJobCount;
    public ISynchronizedView<JobInfo, JobInfo> ActiveJobs { get; }
    public ISynchronizedView<JobInfo, JobInfo> SuccessfulJobs { get; }
    public ISynchronizedView<JobInfo, JobInfo> PausedJobs { get; }
    public ISynchronizedView<JobInfo, JobInfo> FailedJobs { get; }

    public void AddJob(TJob job)
    {
        // SubscribeOnSynchronize and Synchronize run both the subscribe call and every onNext and
        // onCompleted under _guard, so these updates cannot interleave with the locked public
        // methods.
        var subscription = job.AsObservable()
            .SubscribeOnSynchronize(_guard)
            .Synchronize(_guard)
            .Subscribe(
                onNext: j =>
                {
                    var jobInfo = JobInfoFactory.FromJob(j);

                    // Entries are matched by job Id, so each new snapshot of a job overwrites the
                    // earlier one at the same position in the list.
                    var index = _jobs.IndexOfBy(x => x.Id == j.Id);
                    if (index != -1)
                    {
                        var existingJob = _jobs[index];
                        if (existingJob.Equals(jobInfo))
                        {
                            return;
                        }
                        // Moves one count from the old status to the new one. For InProgress to
                        // Success, InProgress has no counter, so only _completedJobCount rises by
                        // one.
                        CountStatusChange(existingJob.Status, jobInfo.Status);

                        _jobs[index] = jobInfo;

                        (existingJob as IDisposable)?.Dispose();
                    }
                    else
                    {
                        _totalJobCount++;
                        CountStatusChange(null, jobInfo.Status);
                        _jobs.Add(jobInfo);
                    }

                    // Superseded entries are removed before trimming, so TrimFinished counts the
                    // list as it stands after that removal.
                    RemoveSupersededJobs(jobInfo);
                    TrimFinished(jobInfo.Status);
                },
                onCompleted: _ =>
                {
                    // Completion only drops and disposes the subscription; the job's entry stays
                    // in the list.
                    _subscriptions.Remove(job.Id, out var completedSubscription);
                    completedSubscription?.Dispose();
                });

        lock (_guard)
        {
            _subscriptions.Add(job.Id, subscription);
        }
    }

    // Keeps the most recent entries of the given status, dropping the oldest
    // terminal entries beyond RetainedPerFinishedStatus.
    private void TrimFinished(JobStatus status)
    {
        // Active and paused entries are never trimmed; every other status, Cancelled included, is
        // capped.
        if (status is JobStatus.InProgress or JobStatus.Paused)
        {
            return;
        }

        // Example: with 12 Failed entries, excess is 2, so the first two Failed entries in list
        // order are dropped; new jobs are appended at the end.
        var excess = CountOf(status) - RetainedPerFinishedStatus;
        var index = 0;
        while (index < _jobs.Count && excess > 0)
        {
            if (_jobs[index].Status != status)
            {
                index++;
                continue;
            }

            // index is not advanced after a drop because RemoveAt shifts the next entry into the
            // same slot.
            DropEntryAt(index);
            excess--;
        }
    }

    private int CountOf(JobStatus status)
    {
        var count = 0;
        for (var i = 0; i < _jobs.Count; i++)
        {
            if (_jobs[i].Status == status)
            {
                count++;
            }
        }
        return count;
    }

    // Removes the entry at index together with its job's subscription.
    private void DropEntryAt(int index)
    {
        var entry = _jobs[index];
        _jobs.RemoveAt(index);
        // Counters are not changed here; callers that need them adjusted, such as
        // RemoveSupersededJobs, do it themselves.
        _subscriptions.Remove(entry.Id, out var subscription);
        (entry as IDisposable)?.Dispose();
        subscription?.Dispose();
    }

    private void CountStatusChange(JobStatus? from, JobStatus to)
    {
        if (from is not null)
        {
            AddToStatusCount(from.Value, -1);
        }

        AddToStatusCount(to, 1);
    }

    private void AddToStatusCount(JobStatus status, int delta)
    {
        switch (status)
        {
            case JobStatus.Success:
                _completedJobCount += delta;
                break;
            case JobStatus.Failed:
                _failedJobCount += delta;
                break;
            case JobStatus.Cancelled:
                _cancelledJobCount += delta;
                break;
        }
    }

    private void RemoveSupersededJobs(JobInfo finished)
    {
        // Only Failed or Success snapshots can supersede others; Cancelled does not count as
        // finished here.
        if (!IsFinished(finished.Status))
        {
            return;
        }

        // Walks backwards so that removing an entry does not shift the indexes still to be
        // visited.
        for (var i = _jobs.Count - 1; i >= 0; i--)
        {
            var other = _jobs[i];
            if (ReferenceEquals(other, finished) ||
                !IsSameItem(other, finished) ||
                !Supersedes(finished, other))
            {
                continue;
            }

            // Unlike trimming, superseding also takes the entry out of the total and out of its
            // status count.
            _totalJobCount--;
            AddToStatusCount(other.Status, -1);
            DropEntryAt(i);
        }
    }

    /// <summary>
    /// Only Failed entries are superseded: by any finished job of the same Type, or by a Success
    /// whose HasIdentity is true, whatever its type. Example: a Failed upload followed by a
    /// successful upload with the same FileId removes the Failed entry.
    /// </summary>
    private static bool Supersedes(JobInfo finished, JobInfo superseded)
        => superseded.Status == JobStatus.Failed &&
           (finished.Type == superseded.Type ||
            (finished.Status == JobStatus.Success && HasIdentity(finished)));

    private static bool IsSameItem(JobInfo first, JobInfo second)
    {
        // A matching FileId or NodeId makes two entries the same item; a case-insensitive path
        // comparison is used only when neither entry passes HasIdentity.
        if (first.FileId is { } firstFileId &&
            second.FileId is { } secondFileId &&
            firstFileId == secondFileId)
        {
            return true;
        }

        if (first.NodeId is { } firstNodeId &&
            second.NodeId is { } secondNodeId &&
            firstNodeId == secondNodeId)
        {
            return true;
        }

        if (HasIdentity(first) || HasIdentity(second))
        {
            return false;
        }

        return string.Equals(first.Path, second.Path, StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsFinished(JobStatus status)
        => status is JobStatus.Failed or JobStatus.Success;

    public void RemoveJob(TJob job)
    {
        lock (_guard)
        {
            // The entry is removed by equality with a fresh snapshot, so it is removed, and
            // counters lowered, only when the list holds an equal snapshot; the subscription is
            // disposed either way.
            var jobToRemove = JobInfoFactory.FromJob(job);
            _subscriptions.Remove(jobToRemove.Id, out var subscription);
            subscription?.Dispose();

            if (_jobs.Remove(jobToRemove))
            {
                _totalJobCount--;
                AddToStatusCount(jobToRemove.Status, -1);
            }
        }
    }

    public void ClearAll()
    {
        lock (_guard)
        {
            foreach (var subscription in _subscriptions.Values)
            {
                subscription.Dispose();
            }
            _subscriptions.Clear();

            _jobs.Clear();
            _totalJobCount = 0;
            _completedJobCount = 0;
            _failedJobCount = 0;
            _cancelledJobCount = 0;
        }
    }

    public void ClearFinished()
    {
        lock (_guard)
        {
            var remainingJobs = _jobs.Where(j => j.Status is not (JobStatus.Cancelled or JobStatus.Failed or JobStatus.Success)).ToArray();

            _jobs.Clear();
            _jobs.AddRange(remainingJobs);

            // Example: a total of 15 with 5 completed, 3 failed and 2 cancelled leaves a total of
            // 5.
            _totalJobCount -= _completedJobCount + _failedJobCount + _cancelledJobCount;
            _completedJobCount = 0;
            _failedJobCount = 0;
            _cancelledJobCount = 0;
        }
    }

    public void ClearFailed()
    {
        lock (_guard)
        {
            var remainingJobs = _jobs.Where(j => j.Status != JobStatus.Failed).ToArray();

            _jobs.Clear();
            _jobs.AddRange(remainingJobs);

            _totalJobCount -= _failedJobCount;
            _failedJobCount = 0;
        }
    }
}
