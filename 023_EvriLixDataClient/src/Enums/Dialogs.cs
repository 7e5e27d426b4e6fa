/*
 * Names the client's dialog kinds, from creating, downloading, converting and deleting lockers to
 * sync error and files-in-use notices.
 */
namespace EvriLix.Data.Client.Enums
{
    public enum Dialogs
    {
        DeleteLockerConfirmation,
        CreateLocker,
        DownloadLocker,
        LockerUnavailable,
        PartiallySynced,
        SyncErrorFilesList,
        FilesInUse,
        ConvertToLocker,
        ConvertToLockerProgressBar,
        ConvertLockerType,
        ConvertLockerTypeProgressBar,
        RemoveFromSideBarConfirmation,
        DialogScreen,
        LockerNameSyncError
    }
}
