namespace EvriLix.Shared.Data;

/// <summary>
/// Values run from 0 in declaration order; reordering changes the stored number.
/// </summary>
public enum NotificationCategory
{
  ShareReceived,
  ShareRoleChanged,
  FileConflict,
  FilesRecovered,
  FileSyncBlocked,
  DebugTest,

  // The names that the EvriLix.Core sync notifications use: the blocked-files toasts that
  // FileSyncBlockedNotificationComposer shows and UnsyncableFilesNotifier clears.
  Sync = FileSyncBlocked,
  DeviceOwnership = FileSyncBlocked
}
