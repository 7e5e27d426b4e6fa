/*
 * Holds jobs that did not finish so that they can be handed back later. Failed jobs sit in a
 * dictionary keyed by path and job type, and paused jobs sit in a queue. Enqueue sorts each job by
 * status, dropping cancelled jobs and failures caused by a missing file or directory. A later
 * successful job with the same key removes the stored failure along with its jobs-writer record.
 * DequeueJobs drains both collections at once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Services.JobPools;

internal class FailureJobPool : IFailureJobPool
{
    private readonly ILogger<FailureJobPool> _logger;
    private readonly IJobsWriter _jobsWriter;

    /// <summary>
    /// Keying on (Path, Type) means a new failure for the same path and type replaces the old one.
    /// For example, two failed downloads of one path leave only the later job.
    /// </summary>
    private readonly ConcurrentDictionary<(string, JobType), Job> _failedJobs = new();
    private readonly ConcurrentQueue<Job> _pausedJobs = new();

    public FailureJobPool(ILogger<FailureJobPool> logger, IJobsWriter jobsWriter)
    {
        _logger = logger;
        _jobsWriter = jobsWriter;
    }

    /// <summary>
    /// ToArray takes a snapshot, so concurrent adds or removes cannot disturb the projection.
    /// </summary>
    private Job[] _allFailedJobs => _failedJobs.ToArray().SelectToArray(f => f.Value);

    public void ClearAll()
    {
        _pausedJobs.Clear();
        _failedJobs.Clear();
        _jobsWriter.ClearAll();
    }

    /// <summary>
    /// Paused jobs are kept; only failed jobs are cleared.
    /// </summary>
    public void ClearFailed()
    {
        _failedJobs.Clear();
        _jobsWriter.ClearFailed();
    }

    public void Enqueue(Job job)
    {
        if (job.Status is JobStatus.Cancelled)
        {
            _logger.LogInformation("Received cancelled job {Id}, discarding", job.FileId);
            return;
        }

        if (job.Status is JobStatus.Paused)
        {
            _logger.LogInformation("Received paused job {Id}", job.FileId);
            _pausedJobs.Enqueue(job);
            return;
        }

        if (!ShouldEnqueueJob(job))
        {
            return;
        }

        _logger.LogInformation("Received failed job {Id}", job.FileId);

        _failedJobs[(job.Path, job.Type)] = job;
    }

    public void RemoveRelatedFailedJobs(IEnumerable<Job> jobs)
    {
        List<Job> updatedJobs = [];

        foreach (var successfulJob in jobs)
        {
            // Only keys that were actually stored lead to a writer call, so duplicates in the
            // input and jobs that never failed are skipped. The writer receives the successful
            // job, not the stored failed one.
            if (!_failedJobs.TryRemove((successfulJob.Path, successfulJob.Type), out var resolvedJob))
            {
                continue;
            }

            updatedJobs.Add(successfulJob);
            _logger.LogDebug("Successfully removed job. type - {Type}, file id - {FileId}, path - {Path}",
                successfulJob.Type, resolvedJob.FileId, resolvedJob.Path);
        }

        if (updatedJobs.Count == 0)
        {
            return;
        }

        foreach (var updatedJob in updatedJobs)
        {
            _jobsWriter.RemoveJob(updatedJob);
        }
    }

    public Job[] DequeueJobs()
    {
        // Returns the failed jobs first, then the paused jobs in enqueue order. It leaves both
        // collections empty and clears the writer's finished records.
        var failed = _allFailedJobs;
        var pausedJobs = _pausedJobs.ToArray();
        _pausedJobs.Clear();
        _failedJobs.Clear();
        _jobsWriter.ClearFinished();

        return [..failed, ..pausedJobs];
    }

    private static bool ShouldEnqueueJob(Job job)
    {
        // A null Failure falls to the default arm. So a job with no exception that is neither
        // cancelled nor paused is still stored.
        return job.Failure switch
        {
            FileNotFoundException => false,
            DirectoryNotFoundException => false,
            _ => true
        };
    }
}
