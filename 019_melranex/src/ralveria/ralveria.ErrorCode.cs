/*
 * Numbers 29 error kinds from 0 to 28 with no gaps. An int in that range casts to a named member;
 * a larger int still casts, but matches no name.
 */
namespace ralveria;

public enum ErrorCode
{
    /// <summary>
    /// InternalError is 0, so an uninitialized or default ErrorCode reads as InternalError, not as
    /// a success value.
    /// </summary>
    InternalError = 0,
    PlatformError = 1,
    ConstraintViolation = 2,
    OperationCancelled = 3,
    NotImplemented = 4,
    ConnectionFailure = 5,
    Timeout = 6,
    QuotaExceeded = 7,
    Unauthorized = 8,
    DataReaderSizeExceeded = 9,
    NameConflict = 10,
    MissingPermissions = 11,
    ActionOverwritten = 12,
    UnsynchronizedLocalState = 13,
    UntrustedEntry = 14,
    JournalBusy = 15,
    NodeChanged = 16,
    UnreachableAncestor = 17,
    ServiceTemporarilyUnavailable = 18,
    ClockSkew = 19,
    MissingThumbnail = 20,
    ChecksumMismatch = 21,
    InvalidDownloadTag = 22,
    LostJournalAccess = 23,
    DeviceRegistrationNeeded = 24,
    ShareLinkExpired = 25,
    DropLinkExpired = 26,
    UploadRetryNeeded = 27,
    ThumbnailUpdateNotSupported = 28,
}
