namespace EvriLix.Data.Client.Enums
{
    /// <summary>
    /// Identifies each kind of modal dialog through IModalDialog.DialogType. Insert new members
    /// only at the end if the numeric values are stored or compared anywhere.
    /// </summary>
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
        HardDeleteConfirmation
    }
}
