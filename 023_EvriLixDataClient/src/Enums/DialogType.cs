/*
 * Names the kinds of dialogs and windows the client opens, so that a dialog can report what it is.
 * The members after HardDeleteConfirmation begin with aliases, each equal to an earlier member, so
 * comparisons and switches treat both names as one value. The block from OnTop onward then adds
 * new values that stay distinct from all the earlier ones.
 */
namespace EvriLix.Data.Client.Enums
{
    public enum DialogType
    {
        CreateLocker,
        LockerUnavailable,
        FilesInUse,
        ConvertToLocker,
        ConvertToLockerProgressBar,
        RemoveFromSideBarConfirmation,
        LockerNameSyncError,
        ShareLocker,
        AddPeopleToShare,
        ConfirmMasterPassword,
        ConvertLockerType,
        ConvertLockerTypeProgressBar,
        SyncFailed,
        ShareViaLink,
        DownloadFiles,
        FileSyncError,
        LeaveLockerConfirmation,
        DeleteLocker,
        RemoveShareAccessConfirmation,
        FolderCollisionDialog,
        FileCollisionDialog,
        GeneralCollisionDialog,
        CopyOrMoveDialog,
        ConfirmCloseEncryptionDialog,
        AboutDialog,
        WelcomeDialog,
        ReadonlyLockerWarningDialog,
        AcknowledgmentsDialog,
        ReleaseNotesDialog,
        OrganizationInviteDeclineDialog,
        ProgressBarDialog,
        ProgressBar,
        ShareLockerViaLinkDelete,
        ShareACopyViaLinkDelete,
        HardDeleteConfirmation,
        // The names that the newer view models use: the same dialogs, and the kinds that the shell reads.
        About = AboutDialog,
        Acknowledgments = AcknowledgmentsDialog,
        ConfirmAccountPassword = ConfirmMasterPassword,
        ConfirmCloseWhileEncrypting = ConfirmCloseEncryptionDialog,
        ConvertToLockerDialog = ConvertToLocker,
        DeleteModalFileShareLink = ShareACopyViaLinkDelete,
        DeleteModalLockerShareLink = ShareLockerViaLinkDelete,
        FileCollisionGeneralChoiceModal = GeneralCollisionDialog,
        FileCollisionModal = FileCollisionDialog,
        FolderCollisionModal = FolderCollisionDialog,
        ModalProgressBarDialog = ProgressBar,
        ProgressBarDialogView = ProgressBarDialog,
        /// <summary>
        /// The explicit start is needed. The member before it, ProgressBarDialogView, equals
        /// ProgressBarDialog (30), so an implicit OnTop would be 31 and equal ProgressBar.
        /// Anchoring it to HardDeleteConfirmation (34) gives OnTop 35, and then Controls 36 through
        /// NewLockerDefaultPath 40. Adding a base member after HardDeleteConfirmation would shift
        /// this block.
        /// </summary>
        OnTop = HardDeleteConfirmation + 1,
        Controls,
        AddFilesOrFolders,
        NewLocker,
        SharedWithMe,
        NewLockerDefaultPath
    }
}
