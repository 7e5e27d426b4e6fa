/*
 * Keeps one JobInfo snapshot per job id in an observable list and refreshes it from each job's own
 * observable stream, exposing status-filtered views of that list. A single lock object is shared
 * by the stream callbacks and by every mutating method, so updates, removals and clears do not
 * interleave. Each added job's subscription is stored by id, so it can be disposed on removal, on
 * clear-all or when the job's stream completes.
 */
using System.Collections.Concurrent;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.JobsModule.Models.Jobs.V4;
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data;
using ObservableCollections;
using R3;

namespace EvriLix.JobsModule.Services.Observability;

internal class JobsReadWriter<TJob> : IJobsWriter<TJob>, IJobsReader
    where TJob : IJob<TJob>
{
    private readonly ObservableList<JobInfo> _jobs = [];
    private readonly object _guard = new();
    /// <summary>
    /// Subscriptions keyed by job id, so each id can appear only once.
    /// </summary>
    private readonly Dictionary<Guid, IDisposable> _subscriptions = [];

    public JobsReadWriter()
    {
        // Each view maps a snapshot to itself and filters by one status. Snapshots with other
        // statuses, such as Cancelled, appear only in Jobs.
        ISynchronizedView<JobInfo, JobInfo> activeView = _jobs.CreateView(job => job);
        activeView.AttachFilter(job => job.Status == JobStatus.Running);
        ActiveJobs = activeView;

        ISynchronizedView<JobInfo, JobInfo> successfulView = _jobs.CreateView(job => job);
        successfulView.AttachFilter(job => job.Status == JobStatus.Successful);
        SuccessfulJobs = successfulView;

        ISynchronizedView<JobInfo, JobInfo> pausedView = _jobs.CreateView(job => job);
        pausedView.AttachFilter(job => job.Status == JobStatus.Paused);
        PausedJobs = pausedView;

        ISynchronizedView<JobInfo, JobInfo> failedView = _jobs.CreateView(job => job);
        failedView.AttachFilter(job => job.Status == JobStatus.Failed);
        FailedJobs = failedView;
    }

    public IObservableCollection<JobInfo> Jobs => _jobs;

    public ISynchronizedView<JobInfo, JobInfo> ActiveJobs { get; }

    public ISynchronizedView<JobInfo, JobInfo> SuccessfulJobs { get; }

    public ISynchronizedView<JobInfo, JobInfo> PausedJobs { get; }

    public ISynchronizedView<JobInfo, JobInfo> FailedJobs { get; }

    public void AddJob(TJob job)
    {
        // Subscribing and every callback run under _guard, the same lock that the other methods
        // take.
        IDisposable subscription = job.AsObservable()
            .SubscribeOnSynchronize(_guard)
            .Synchronize(_guard)
            .Subscribe(j =>
                {
                    var newInfo = JobInfoFactory.FromJob(j);
                    var existingIndex = _jobs.IndexOfBy(x => x.Id == j.Id);
                    if (existingIndex != -1)
                    {
                        JobInfo existing = _jobs[existingIndex];
                        // An unchanged snapshot is ignored, so the views receive no replace
                        // notification.
                        if (existing.Equals(newInfo))
                        {
                            return;
                        }

                        _jobs[existingIndex] = newInfo;
                        // The replaced snapshot is disposed only after the list no longer holds
                        // it.
                        if (existing is IDisposable disposableJob)
                        {
                            disposableJob.Dispose();
                        }
                    }
                    else
                    {
                        _jobs.Add(newInfo);
                    }
                },
                _ =>
                {
                    // Runs when the job's stream completes, with success or failure, and drops and
                    // disposes that job's subscription.
                    _subscriptions.Remove(job.Id, out IDisposable? sub);
                    sub?.Dispose();
                });
        lock (_guard)
        {
            // Dictionary.Add throws if a job with the same id was already added.
            _subscriptions.Add(job.Id, subscription);
        }
    }

    public void RemoveJob(TJob job)
    {
        lock (_guard)
        {
            // The snapshot is rebuilt from the job, and removal finds the stored entry by its id.
            var info = JobInfoFactory.FromJob(job);
            _subscriptions.Remove(info.Id, out IDisposable? subscription);
            subscription?.Dispose();
            var index = _jobs.IndexOfBy(x => x.Id == info.Id);
            if (index != -1)
            {
                _jobs.RemoveAt(index);
            }
        }
    }

    public void ClearAll()
    {
        lock (_guard)
        {
            foreach (IDisposable subscription in _subscriptions.Values)
            {
                subscription.Dispose();
            }

            _subscriptions.Clear();
            _jobs.Clear();
        }
    }

    public void ClearFinished()
    {
        lock (_guard)
        {
            // Cancelled, Failed and Successful count as finished. Every other status, such as
            // Running or Paused, stays in the list.
            JobInfo[] unfinished = _jobs.Where(j => j.Status is not (JobStatus.Cancelled or JobStatus.Failed or JobStatus.Successful))
                .ToArray();
            // Subscriptions are left in place, so a cleared job that emits again is added back by
            // its subscription.
            _jobs.Clear();
            _jobs.AddRange(unfinished);
        }
    }

    public void ClearFailed()
    {
        lock (_guard)
        {
            // Only Failed entries are dropped, and the rest keep their order.
            JobInfo[] pending = _jobs.Where(j => j.Status != JobStatus.Failed)
                .ToArray();
            _jobs.Clear();
            _jobs.AddRange(pending);
        }
    }
}

internal class JobsReadWriter : JobsReadWriter<Job>, IJobsWriter;

internal class JobsReadWriterV4 : JobsReadWriter<JobV4>, IJobsWriterV4;
