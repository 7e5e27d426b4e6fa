/*
 * Marks a finished job as done, setting its success flag from whether a failure is recorded and
 * logging its outcome under a hashed form of its file-system path. Upload and update jobs also add
 * their file id to the log line. An exception thrown while finalizing goes to the exception
 * handler with that path and id.
 */
using System;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

internal class JobFinalizeService<T> : IFinalizeJobService<T> where T : JobV4
{
    private readonly IExceptionHandler<JobFinalizeService<T>> _exceptionHandler;
    private readonly IPathHashConverter _pathHashConverter;
    private readonly ILogger<JobFinalizeService<T>> _logger;

    public JobFinalizeService(IJobsWriterV4 jobsWriter,
        IExceptionHandler<JobFinalizeService<T>> exceptionHandler,
        IPathHashConverter pathHashConverter,
        ILogger<JobFinalizeService<T>> logger)
    {
        _exceptionHandler = exceptionHandler;
        _pathHashConverter = pathHashConverter;
        _logger = logger;
    }

    public void FinalizeJob(T job)
    {
        // This runs before the try, so an exception from hashing or id lookup reaches the caller
        // instead of the handler.
        var hashedPath = _pathHashConverter.GetHashedPath(job.FileSystemPath);
        var fileId = job is UploadJobV4 uploadJob ? uploadJob.FileId :
            job is UpdateJobV4 updateJob ? updateJob.FileId : (FileId?)null;
        // Other job types get an empty string, so their log lines have no fileId part.
        var logFileId = fileId.HasValue ? $" fileId:`{fileId}`" : "";
        try
        {
            // Success depends only on Failure, while the log branch below depends only on Status.
            job.IsSuccessful = job.Failure is null;

            if (job.Status == JobStatus.Error)
            {
                _logger.LogInformation("The {JobType} job for `{HashedPath}`{FileId} finished with failure: {FailureType}",
                    job.Type, hashedPath, logFileId, job.Failure?.GetType().Name);
            }
            else
            {
                _logger.LogInformation("The {JobType} job for `{HashedPath}`{FileId} finished. JobStatus: {Status}",
                    job.Type, hashedPath, logFileId, job.Status);
            }

            // This is set last, so it stays unset if logging throws.
            job.IsDoneProcessing = true;
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, $"Encountered an error while finalizing the job: `{hashedPath}`{logFileId}", true);
        }
    }
}
