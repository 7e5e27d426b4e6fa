using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

/// <summary>
/// Handles ralveria exceptions during job execution with differentiated behavior:
/// - Fatal errors (QuotaExceeded, DataReaderSizeExceeded, ConstraintViolation, MissingPermissions,
///   ClockSkew, ServiceTemporarilyUnavailable): fail the job.
/// - Recoverable errors (UnreachableAncestor, NodeChanged, NameConflict, ActionOverwritten,
///   LostJournalAccess): cancel the job; another sync cycle will resolve.
/// - Snapshot errors (UnsynchronizedLocalState): cancel the job, the snapshot will update on next sync.
/// </summary>
internal static class RalveRiaErrorHandler {
    /// <summary>
    /// Must list exactly the types handled by HandleAsync; any other RalveRiaException passed there
    /// would be cancelled as recoverable.
    /// </summary>
    public static bool CanHandle(RalveRiaException ex) => 
        ex is QuotaExceededException or DataReaderSizeExceededException 
            or NodeChangedException or UnreachableAncestorException 
            or NameConflictException or ActionOverwrittenException 
            or LostJournalAccessException or ConstraintViolationException
            or UnsynchronizedLocalStateException or MissingPermissionsException
            or ServiceTemporarilyUnavailableException
            or ClockSkewException;

    /// <summary>
    /// Failing sets job.Failure and leaves the job in place; cancelling awaits job.Cancel. The path
    /// is logged only in hashed form.
    /// </summary>
    public static async Task HandleAsync(RalveRiaException ex, JobV4 job, ILogger logger, string hashedPath, string operation) {
        switch (ex) {
            case QuotaExceededException:
            case DataReaderSizeExceededException:
            case ConstraintViolationException:
            case MissingPermissionsException:
                job.Failure = ex;
                logger.LogWarning(
                    "{Operation} failed for `{Path}`: {Error} — {Message}",
                    operation, hashedPath, ex.Code, ex.Message);
                break;

            case ClockSkewException:
                job.Failure = ex;
                logger.LogWarning(
                    "{Operation} failed for `{Path}`: device clock is out of sync — fix the clock and refresh",
                    operation, hashedPath);
                break;

            // Treated as a failure rather than a cancel so the job keeps its error instead of
            // being dropped.
            case ServiceTemporarilyUnavailableException:
                job.Failure = ex;
                logger.LogWarning(
                    "{Operation} delayed for `{Path}`: backend temporarily unavailable (S3 SlowDown after ralveria retries) — RetryQueue will retry with delay",
                    operation, hashedPath);
                break;

            // Logged at Debug, since a stale snapshot is expected and refreshes on the next sync.
            case UnsynchronizedLocalStateException:
                await job.Cancel();
                logger.LogDebug(
                    ex,
                    "{Operation} cancelled for `{Path}`: {Error} — {Message}",
                    operation, hashedPath, ex.Code, ex.Message);
                break;

            // Reached only by the remaining types accepted by CanHandle, so every one of them
            // cancels rather than fails.
            default:
                // Caller-caused recoverable (UnreachableAncestor, NodeChanged, NameConflict,
                // ActionOverwritten, LostJournalAccess). Cancel the job; another sync
                // cycle will reconcile state.
                await job.Cancel();
                logger.LogWarning(
                    ex,
                    "{Operation} cancelled for `{Path}`: {Error} — {Message}",
                    operation, hashedPath, ex.Code, ex.Message);
                break;
        }
    }
}
