/*
 * Closes out a finished job by setting its success flag from whether a failure was recorded and
 * logging one information line. That line carries the job type, the hashed path and, for upload
 * and update jobs, the file id. It then marks the job as done processing. Any exception raised
 * along the way goes to the exception handler rather than escaping to the caller.
 */
using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts.V4;
using EvriLix.JobsModule.Models.Jobs.V4;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Services.V4.JobPools;

/// <summary>
/// Service for finalizing remote jobs.
/// </summary>
/// <param name="jobsWriter">The writer for jobs.</param>
/// <param name="exceptionHandler">The exception handler.</param>
/// <param name="pathHashConverter">The path hash converter.</param>
/// <param name="logger">The logger.</param>
internal class JobFinalizeService<T>(
    IJobsWriterV4 jobsWriter,
    IExceptionHandler<JobFinalizeService<T>> exceptionHandler,
    IPathHashConverter pathHashConverter,
    ILogger<JobFinalizeService<T>> logger)
    : IFinalizeJobService<T> where T : JobV4
{
    private readonly IExceptionHandler<JobFinalizeService<T>> _exceptionHandler = exceptionHandler;

    private readonly IPathHashConverter _pathHashConverter = pathHashConverter;

    private readonly ILogger<JobFinalizeService<T>> _logger = logger;

    /// <inheritdoc />
    public void FinalizeJob(T job)
    {
        string hashedPath = _pathHashConverter.GetHashedPath(job.FileSystemPath);
        // Upload and update jobs carry a file id, so their log lines get a suffix such as "
        // fileId:`42`". Every other job type gets an empty suffix, so the same message templates
        // still read cleanly.
        string fileIdText = job is UploadJobV4 uploadJob
            ? $" fileId:`{uploadJob.FileId}`"
            : job is UpdateJobV4 updateJob
                ? $" fileId:`{updateJob.FileId}`"
                : string.Empty;

        try
        {
            // Success follows Failure alone; Status only decides which of the two log messages
            // below is written.
            job.IsSuccessful = job.Failure is null;
            // A Failed job logs the runtime type name of its failure, or null if none was
            // recorded. Other statuses log the status value itself.
            if (job.Status == JobStatus.Failed)
            {
                _logger.LogInformation(
                    "The {JobType} job for `{HashedPath}`{FileId} finished with failure: {FailureType}",
                    job.Type,
                    hashedPath,
                    fileIdText,
                    job.Failure?.GetType().Name);
            }
            else
            {
                _logger.LogInformation(
                    "The {JobType} job for `{HashedPath}`{FileId} finished. JobStatus: {Status}",
                    job.Type,
                    hashedPath,
                    fileIdText,
                    job.Status);
            }

            // This is set last, so if logging throws, the job stays not done and the catch only
            // reports the error.
            job.IsDoneProcessing = true;
        }
        catch (Exception e)
        {
            // The hashed path and file-id suffix are computed before the try, so they are
            // available here and the raw path never appears in the message.
            _exceptionHandler.HandleAsError(e, $"Encountered an error while finalizing the job: `{hashedPath}`{fileIdText}");
        }
    }
}
