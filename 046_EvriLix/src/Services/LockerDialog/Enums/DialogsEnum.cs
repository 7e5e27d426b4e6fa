/*
 * Names the locker dialogs, from creation, download, deletion and conversion to sync errors and
 * files in use; DeleteLockerConfirmation is the default value.
 */
namespace EvriLix.Services.LockerDialog.Enums
{
    public enum DialogsEnum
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
