/*
 * Maps exceptions raised by sync operations to a FailureKind, then turns that kind into an
 * OperationResult that tells the caller to retry later, abort or fail. Resolve calls Classify
 * first, and the outcome, reason text and optional retry delay all come from its result.
 * AttemptBudget gives an attempt cap that only file-in-use failures receive. The class holds no
 * mutable state.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

internal static class ErrorPolicy
{
    /// <summary>
    /// Retry delay set only on results for ServiceTemporarilyUnavailableException; every other
    /// transient result leaves RetryAfter null.
    /// </summary>
    private static readonly TimeSpan ServiceUnavailableFloor = TimeSpan.FromSeconds(60);
    /// <summary>
    /// Attempt cap that AttemptBudget returns for FileInUse failures.
    /// </summary>
    private const int HeldFileAttempts = 3;
    /// <summary>
    /// HResult values compared against IOException.HResult in Classify; unchecked is required
    /// because each value, as written, does not fit in a signed int.
    /// </summary>
    private const int ErrorDiskFull = unchecked((int)0x80070070);
    private const int ErrorHandleDiskFull = unchecked((int)0x80070027);
    private const int ErrorCloudFileAccessDenied = unchecked((int)0x8007018B);
    private const int ErrorInvalidParameter = unchecked((int)0x80070057);
    private const int ErrorSharingViolation = unchecked((int)0x80070020);
    private const int ErrorLockViolation = unchecked((int)0x80070021);

    /// <summary>
    /// Arms are tested top to bottom and the first type match wins, so FileNotFoundException and
    /// DirectoryNotFoundException, which derive from IOException, become ItemGone before the
    /// IOException arm is reached. An IOException with an unlisted HResult is Transient, and an
    /// exception matching no arm is Fatal.
    /// </summary>
    public static FailureKind Classify(Exception ex) => ex switch
    {
        ServiceTemporarilyUnavailableException => FailureKind.Transient,
        ConnectionFailureException => FailureKind.Transient,
        RalveRiaTimeoutException => FailureKind.Transient,
        ConnectivityRequiredException => FailureKind.Transient,
        JournalBusyException => FailureKind.Transient,
        ChecksumMismatchException => FailureKind.Transient,
        InternalErrorException => FailureKind.Transient,
        UploadRetryNeededException => FailureKind.Transient,

        NodeChangedException => FailureKind.StaleWorld,
        UnsynchronizedLocalStateException => FailureKind.StaleWorld,
        NameConflictException => FailureKind.StaleWorld,
        ActionOverwrittenException => FailureKind.StaleWorld,
        UnreachableAncestorException => FailureKind.ItemGone,
        RalveRiaOperationCanceledException => FailureKind.ItemGone,

        UnauthorizedException => FailureKind.Terminal,
        QuotaExceededException => FailureKind.Terminal,
        DataReaderSizeExceededException => FailureKind.Terminal,
        MissingPermissionsException => FailureKind.Terminal,
        LostJournalAccessException => FailureKind.Terminal,
        UntrustedEntryException => FailureKind.Terminal,
        ShareLinkExpiredException => FailureKind.Terminal,
        DropLinkExpiredException => FailureKind.Terminal,
        MissingThumbnailException => FailureKind.Terminal,
        InvalidDownloadTagException => FailureKind.Terminal,
        NameTooLongException => FailureKind.Terminal,

        OperationCanceledException => FailureKind.Transient,

        UsnMismatchPlatformException => FailureKind.StaleWorld,

        FileNotFoundException => FailureKind.ItemGone,
        DirectoryNotFoundException => FailureKind.ItemGone,

        UnauthorizedAccessException => FailureKind.AccessBlocked,

        // Platform IO errors: known codes are mapped explicitly; any other IO failure retries.
        IOException io => io.HResult switch
        {
            ErrorSharingViolation or ErrorLockViolation => FailureKind.FileInUse,
            ErrorHandleDiskFull or ErrorDiskFull or ErrorCloudFileAccessDenied => FailureKind.Terminal,
            ErrorInvalidParameter => FailureKind.ItemGone,
            _ => FailureKind.Transient,
        },

        ExternalException => FailureKind.Transient,

        _ => FailureKind.Fatal,
    };

    /// <summary>
    /// True when an InternalErrorException reports an expired content reference.
    /// </summary>
    public static bool IsReplacedContentReference(Exception ex) =>
        ex is InternalErrorException &&
            ex.Message.Contains("Expired", StringComparison.Ordinal);

    /// <summary>
    /// Only FileInUse gets a finite budget of HeldFileAttempts; every other kind, and null, returns
    /// null.
    /// </summary>
    public static int? AttemptBudget(FailureKind? kind) => kind is FailureKind.FileInUse ? HeldFileAttempts : null;

    public static OperationResult Resolve(Exception ex)
    {
        var failureKind = Classify(ex);
        // Reason joins kind and exception type name, e.g. "Transient: ConnectionFailureException".
        var reason = $"{failureKind}: {ex.GetType().Name}";

        // StaleWorld, AccessBlocked and FileInUse retry without a delay hint, and ItemGone aborts.
        // Terminal, Fatal and any other kind fall to the discard arm and become Failed.
        return failureKind switch
        {
            FailureKind.Transient => new OperationResult
            {
                Outcome = OperationOutcome.RetryLater,
                Reason = reason,
                RetryAfter = ex is ServiceTemporarilyUnavailableException ? ServiceUnavailableFloor : null,
                Exception = ex,
                FailureKind = failureKind,
            },
            FailureKind.StaleWorld or FailureKind.AccessBlocked or FailureKind.FileInUse => new OperationResult
            {
                Outcome = OperationOutcome.RetryLater,
                Reason = reason,
                Exception = ex,
                FailureKind = failureKind,
            },
            FailureKind.ItemGone => new OperationResult
            {
                Outcome = OperationOutcome.Abort,
                Reason = reason,
                Exception = ex,
                FailureKind = failureKind,
            },
            _ => new OperationResult
            {
                Outcome = OperationOutcome.Failed,
                Reason = reason,
                Exception = ex,
                FailureKind = failureKind,
            },
        };
    }
}
