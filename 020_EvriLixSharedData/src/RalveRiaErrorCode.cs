/*
 * Error codes take implicit values in declaration order, so inserting a member renumbers every
 * later one, which shifts any stored or sent number. The only exception is Unknown, which is
 * pinned far above the rest.
 */
namespace EvriLix.Shared.Data;

public enum RalveRiaErrorCode
{
  InternalError,
  ConstraintViolation,
  OperationCancelled,
  ConnectionFailure,
  Timeout,
  QuotaExceeded,
  Unauthorized,
  NameConflict,
  MissingPermissions,
  ActionOverwritten,
  UnsynchronizedLocalState,
  UntrustedEntry,
  JournalBusy,
  MissingThumbnail,
  ChecksumMismatch,
  InvalidDownloadTag,
  LostJournalAccess,
  DeviceRegistrationNeeded,
  NotImplemented,
  DataReaderSizeExceeded,
  NodeChanged,
  UnreachableAncestor,
  ShareLinkExpired,
  DropLinkExpired,
  ConnectivityRequired,
  ServiceTemporarilyUnavailable,
  ClockSkew,
  PlatformError,
  UploadRetryNeeded,
  ThumbnailUpdateNotSupported,
  // Background error codes that EvriLix.V4.RalveRiaEventReceiver sorts (another version of the core).
  BlobNotReady,
  BlobIntegrityCheckFailed,
  BlobNotFound,
  RefreshFailed,
  RefreshTokenNotYetUsable,
  WebSocketFailed,
  InvalidToken,
  JournalKeychainUnreachable,
  InsufficientStorage,
  CacheObjectNotFound,
  OrdinalNotFound,
  RefreshTokenExpired,
  Operational,
  ApiError,
  Conflict,
  BackendError,
  /// <summary>
  /// Set to int.MaxValue so it stays apart from the sequential codes, which here run from
  /// InternalError at 0 to BackendError at 45.
  /// </summary>
  Unknown = 2147483647
}
