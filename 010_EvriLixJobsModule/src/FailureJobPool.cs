// ReSharper disable once CheckNamespace

using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

internal class FailureJobPool : IFailureJobPool
{
    private readonly ILogger<FailureJobPool> _logger;

    private readonly IJobsWriter _jobsWriter;
    /// <summary>
    /// Keyed by path and job type, so a newer failure for the same file and type replaces the older
    /// one; paused jobs are queued without any deduplication.
    /// </summary>
    private readonly ConcurrentDictionary<(string Path, JobType jobType), Job> _failedJobs = new();
    private readonly ConcurrentQueue<Job> _pausedJobs = new();

    public FailureJobPool(ILogger<FailureJobPool> logger, IJobsWriter jobsWriter)
    {
        _logger = logger;
        _jobsWriter = jobsWriter;
    }

    private Job[] _allFailedJobs => _failedJobs.ToArray().SelectToArray(f => f.Value);

    public void ClearAll()
    {
        _pausedJobs.Clear();
        _failedJobs.Clear();
        _jobsWriter.ClearAll();
    }

    public void ClearFailed()
    {
        _failedJobs.Clear();
        _jobsWriter.ClearFailed();
    }

    public void Enqueue(Job job)
    {
        // Cancelled jobs are dropped and paused jobs are kept in a separate queue; only the
        // remaining jobs are filtered and stored as failures.
        if (job.Status == JobStatus.Cancelled)
        {
            _logger.LogInformation("Received cancelled job {Id}, discarding", job.FileId);
            return;
        }

        if (job.Status == JobStatus.Paused)
        {
            _logger.LogInformation("Received paused job {Id}", job.FileId);
            _pausedJobs.Enqueue(job);
            return;
        }

        // A job whose Failure is null also passes this check, because null matches neither
        // exception type, and it is stored as well.
        if (!ShouldEnqueueJob(job)) return;

        _logger.LogInformation("Received failed job {Id}", job.FileId);
        _failedJobs[(job.Path, job.Type)] = job;
    }

    public void RemoveRelatedFailedJobs(IEnumerable<Job> jobs)
    {
        var removedJobs = new List<Job>();
        foreach (Job job in jobs)
        {
            // Only jobs whose path and type had a stored failure are removed from the writer; the
            // incoming job, not the stored one, is passed to RemoveJob.
            if (!_failedJobs.TryRemove((job.Path, job.Type), out var removedFailedJob)) continue;
            removedJobs.Add(job);
            _logger.LogDebug("Successfully removed job. type - {Type}, file id - {FileId}, path - {Path}", job.Type, removedFailedJob.FileId, removedFailedJob.Path);
        }

        if (removedJobs.Count == 0) return;
        foreach (var removedJob in removedJobs) _jobsWriter.RemoveJob(removedJob);
    }


    public Job[] DequeueJobs()
    {
        // Both collections are snapshotted before they are cleared; the result lists failed jobs
        // first, then paused jobs in arrival order.
        var failedJobs = _allFailedJobs;
        var pausedJobs = _pausedJobs.ToArray();
        _pausedJobs.Clear();
        _failedJobs.Clear();
        _jobsWriter.ClearFinished();
        return [..failedJobs, ..pausedJobs];
    }

    /// <summary>
    /// Failures caused by a missing file or directory are not kept for retry.
    /// </summary>
    private static bool ShouldEnqueueJob(Job job)
    {
        return job.Failure is not (FileNotFoundException or DirectoryNotFoundException);
    }
}
