/*
 * Turns an Error, which carries a numeric code and a message, into a typed exception object. The
 * code is first mapped to a RalveRiaErrorCode, then a switch picks one exception class per value
 * and passes the message to its constructor. ConstraintViolation is the one value split further,
 * by message prefix, so that NameTooLongException can be told apart. The exception is returned,
 * not thrown, so throwing is left to the caller.
 */
using ralveria;
using EvriLix.Shared.Data;

namespace EvriLix.V4;

/// <summary>
/// Holds no fields, so each result depends only on the Error passed in and on what the mapping call
/// returns.
/// </summary>
internal static class RalveRiaExceptionFactory
{
    /// <summary>
    /// Example: a ConstraintViolation whose message begins "The name of the destination exceeds
    /// maximum supported size" yields NameTooLongException, while any other message yields
    /// ConstraintViolationException. The prefix test is ordinal, so a message that differs only in
    /// letter case falls through to ConstraintViolationException. Unknown yields
    /// UnknownRalveRiaException carrying the Unknown code. Any enum value without its own arm makes
    /// this method throw NotImplementedException instead of returning, so a new RalveRiaErrorCode
    /// value needs an arm here. A null error fails at error.Code, and a null message fails only in
    /// the ConstraintViolation arm, where StartsWith is called on it.
    /// </summary>
    public static RalveRiaException CreateException(Error error)
    {
        // The numeric code is first converted by Mapping.ToErrorCode, so the switch works on
        // RalveRiaErrorCode values and never on raw codes.
        return Mapping.ToErrorCode(error.Code) switch
        {
            RalveRiaErrorCode.InternalError =>
                new InternalErrorException(error.Message),
            RalveRiaErrorCode.ConstraintViolation =>
                error.Message.StartsWith("The name of the destination exceeds maximum supported size",
                    StringComparison.Ordinal)
                    ? new NameTooLongException(error.Message)
                    : new ConstraintViolationException(error.Message),
            RalveRiaErrorCode.OperationCancelled =>
                new RalveRiaOperationCanceledException(error.Message),
            RalveRiaErrorCode.ConnectionFailure =>
                new ConnectionFailureException(error.Message),
            RalveRiaErrorCode.Timeout =>
                new RalveRiaTimeoutException(error.Message),
            RalveRiaErrorCode.QuotaExceeded =>
                new QuotaExceededException(error.Message),
            RalveRiaErrorCode.Unauthorized =>
                new UnauthorizedException(error.Message),
            RalveRiaErrorCode.NameConflict =>
                new NameConflictException(error.Message),
            RalveRiaErrorCode.MissingPermissions =>
                new MissingPermissionsException(error.Message),
            RalveRiaErrorCode.ActionOverwritten =>
                new ActionOverwrittenException(error.Message),
            RalveRiaErrorCode.UnsynchronizedLocalState =>
                new UnsynchronizedLocalStateException(error.Message),
            RalveRiaErrorCode.UntrustedEntry =>
                new UntrustedEntryException(error.Message),
            RalveRiaErrorCode.JournalBusy =>
                new JournalBusyException(error.Message),
            RalveRiaErrorCode.MissingThumbnail =>
                new MissingThumbnailException(error.Message),
            RalveRiaErrorCode.ChecksumMismatch =>
                new ChecksumMismatchException(error.Message),
            RalveRiaErrorCode.InvalidDownloadTag =>
                new InvalidDownloadTagException(error.Message),
            RalveRiaErrorCode.LostJournalAccess =>
                new LostJournalAccessException(error.Message),
            RalveRiaErrorCode.DeviceRegistrationNeeded =>
                new DeviceRegistrationNeededException(error.Message),
            RalveRiaErrorCode.NotImplemented =>
                new RalveRiaNotImplementedException(error.Message),
            RalveRiaErrorCode.DataReaderSizeExceeded =>
                new DataReaderSizeExceededException(error.Message),
            RalveRiaErrorCode.NodeChanged =>
                new NodeChangedException(error.Message),
            RalveRiaErrorCode.UnreachableAncestor =>
                new UnreachableAncestorException(error.Message),
            RalveRiaErrorCode.ShareLinkExpired =>
                new ShareLinkExpiredException(error.Message),
            RalveRiaErrorCode.DropLinkExpired =>
                new DropLinkExpiredException(error.Message),
            RalveRiaErrorCode.ConnectivityRequired =>
                new ConnectivityRequiredException(error.Message),
            RalveRiaErrorCode.ServiceTemporarilyUnavailable =>
                new ServiceTemporarilyUnavailableException(error.Message),
            RalveRiaErrorCode.ClockSkew =>
                new ClockSkewException(error.Message),
            RalveRiaErrorCode.PlatformError =>
                new PlatformException(error.Message),
            RalveRiaErrorCode.UploadRetryNeeded =>
                new UploadRetryNeededException(error.Message),
            RalveRiaErrorCode.ThumbnailUpdateNotSupported =>
                new ThumbnailUpdateNotSupportedException(error.Message),

            // LEAVE THIS TO THE END: Use UnknownRalveRiaException only for unknown exceptions (errors)
            RalveRiaErrorCode.Unknown =>
                new UnknownRalveRiaException(error.Message, RalveRiaErrorCode.Unknown),
            _ =>
                throw new NotImplementedException("Received unknown error code from RalveRia.")
        };
    }
}
