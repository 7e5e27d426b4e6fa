using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Models.Jobs.V4;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Services.V4.JobPools;

/// <summary>
/// Maps <see cref="RalveRiaException"/> instances encountered while a
/// per-item job runs into a job state.
/// </summary>
/// <remarks>
/// <para>
/// Quota, data reader size, constraint violation, missing permissions, clock
/// skew and temporarily unavailable service errors set
/// <see cref="JobV4.Failure"/>. All other handled errors cancel the job via
/// <see cref="JobV4.Cancel"/>.
/// </para>
/// </remarks>
internal static class RalveRiaErrorHandler
{
    /// <summary>
    /// True if <paramref name="ex"/> is one of the exception types
    /// <see cref="HandleAsync"/> knows how to handle per-job.
    /// </summary>
    /// <param name="ex">The exception to check.</param>
    /// <returns>True if <see cref="HandleAsync"/> will handle it.</returns>
    public static bool CanHandle(RalveRiaException? ex) =>
        ex is QuotaExceededException
            or DataReaderSizeExceededException
            or NodeChangedException
            or UnreachableAncestorException
            or NameConflictException
            or ActionOverwrittenException
            or LostJournalAccessException
            or ConstraintViolationException
            or UnsynchronizedLocalStateException
            or MissingPermissionsException
            or ServiceTemporarilyUnavailableException
            or ClockSkewException;

    /// <summary>
    /// Maps an <see cref="RalveRiaException"/> to a per-job state.
    /// Caller is responsible for checking <see cref="CanHandle"/> first.
    /// </summary>
    /// <param name="ex">The exception from the backend.</param>
    /// <param name="job">The job that initiated the backend call.</param>
    /// <param name="logger">Shared job-pool logger.</param>
    /// <param name="hashedPath">Hashed path used in log lines.</param>
    /// <param name="operation">Short label for log lines, e.g. <c>"Upload"</c> or <c>"GetPlaceholderNode"</c>.</param>
    /// <returns>A task.</returns>
    public static async Task HandleAsync(
        RalveRiaException ex,
        JobV4 job,
        ILogger logger,
        string hashedPath,
        string operation)
    {
        switch (ex)
        {
            // These errors are recorded as failures and the job is not cancelled; the failure then
            // decides how the job is handled downstream.
            case QuotaExceededException or DataReaderSizeExceededException or ConstraintViolationException or MissingPermissionsException:
                job.Failure = ex;
                logger.LogWarning(
                    "{Operation} failed for `{Path}`: {Error} — {Message}",
                    operation,
                    hashedPath,
                    ex.Code,
                    ex.Message);
                break;

            case ClockSkewException:
                // Permanent until the device clock is fixed.
                job.Failure = ex;
                logger.LogWarning(
                    "{Operation} failed for `{Path}`: device clock is out of sync — fix the clock and refresh",
                    operation,
                    hashedPath);
                break;

            // Recorded as a failure rather than a cancellation so that a retry with delay can pick
            // the job up.
            case ServiceTemporarilyUnavailableException:
                job.Failure = ex;
                logger.LogWarning(
                    "{Operation} delayed for `{Path}`: backend temporarily unavailable (S3 SlowDown after ralveria retries) — RetryQueue will retry with delay",
                    operation,
                    hashedPath);
                break;

            // This is the same as the default branch except it logs at Debug level, because this
            // state is an expected outcome.
            case UnsynchronizedLocalStateException:
                await job.Cancel();
                logger.LogDebug(
                    ex,
                    "{Operation} cancelled for `{Path}`: {Error} — {Message}",
                    operation,
                    hashedPath,
                    ex.Code,
                    ex.Message);
                break;

            // This covers the remaining types CanHandle accepts: node changed, unreachable
            // ancestor, name conflict, action overwritten and lost journal access.
            default:
                await job.Cancel();
                logger.LogWarning(
                    ex,
                    "{Operation} cancelled for `{Path}`: {Error} — {Message}",
                    operation,
                    hashedPath,
                    ex.Code,
                    ex.Message);
                break;
        }
    }
}
