namespace EvriLix.Core.Analytics.Enums
{
    /// <summary>
    /// Actions reported to usage tracking, grouped loosely by feature area.
    /// </summary>
    public enum AnalyticsAction
    {
        /// <summary>
        /// Values start at 1 and the rest follow implicitly, so inserting or reordering a member
        /// shifts every later value; append new actions at the end if the numbers are stored or
        /// sent.
        /// </summary>
        RegisterSuccess = 1,
        RegisterFail,

        LoginScreen,
        LoginSuccess,
        LoginFail,
        MasterPassCreateScreen,
        MasterPassCreateSuccess,

        /// <summary>
        /// Blank lines only group related actions; they do not affect the numbering.
        /// </summary>
        CreateLockerSuccess,
        UpgradeToFullVersionResults,

        OpenLocker,
        NewFolderSuccess,
        AddFileIntent,
        AddFileSuccess,
        KeepOriginal,
        ExportDecryptedIntent,
        ExportDecryptedSuccess,
        DeleteFileIntent,
        DeleteFileSuccess,
        GiveAccessSuccess,
        DoneOnboardingFlowClickAction,
        UploadCloseButtonIntent,

        CloudCopyLinkIntent,
        CloudProgressScreen,
        CloudShareLinkScreen,
        CloudConfirmScreen,
        CloudAuthenticationScreen,
        LogoutAction,
        OpenLockerNoAccess,

        AddFileButtonClick,
        VerifyYourEmailScreen,
        SearchAction,

        MasterPasswordEntryScreen,
        ResetMasterPassIntent,
        MasterPassUnlockSuccess,
        MasterPassUnlockFail,

        OpenAction,
        ShowShareOptionsClickAction,
        ShareIntent,
        ResetAccountPassIntent,
        ResendVerificationCodeIntent,
        CloudUnlinkAction,

        RecoveryKeyScreen,
        CreateLockerIntent,
        ImportFoldersButtonClick,
        ManageShare,
        RecoveryKeyCopy,
        RenameLockerSuccess,
        RemoveLockerSuccess,
        DeleteLockerIntent,
        DeleteLockerSuccess,
        SkipOnboardingScreenAction,

        ManageShareScreen,

        ResetMasterPassSuccess,
        ResetRecoveryKeySuccess,
        ResetRecoveryKeyIntent,
        EnterRecoveryKeySuccess,
        EnterRecoveryKeyScreen,
        ViewModeSelection,
        SyncSettings,
        SyncLockerStart,
        SyncLockerSuccess,
        SyncLockerFail,
        AutoLockAction,

        SubscriptionStatus,
        SyncFileFail,
        LaunchAppOnStartup,
        AnonymousData,
        VerifyYourEmailSuccess,
        VerifyYourEmailFail,
        FeedbackScreen,
        SendFeedbackSuccess,
        SendFeedbackFail,
        AskMeLater,
        FeedbackScreenClose,

        OpenApp,
        QuitApp,
        LockButtonClick,
        LaunchMinimizedApp,
        SupportButtonClick,
        DownloadOnDoubleClick,
        LoadLockers,
        SyncIgnoreFileAdd,
        FirstAppStart,
        CreateLockerFail,

        ConvertToLocalLockerIntent,
        ConvertToLocalLockerSuccess,
        ConvertToCloudLockerIntent,
        ConvertToCloudLockerSuccess,

        RestoreOptionsEnabled,
        RestoreExtensionsExecuted,
        RestoreConfigExecuted,

        /// <summary>
        /// Each member's number depends on how many members precede it, so removing an unused
        /// action renumbers everything after it.
        /// </summary>
        UseMFA,

        LockerFixIntent,
        LockerFixSuccess,
        LockerFixFail,

        StartScreen,
        UpdatingScreen,
        FailedScreen,
        RestartAppScreen,
        RestartAndUpdateScreen,
        RestartDeviceScreen,
        SetUpScreen,

        MigrationSuccess,
        MigrationFailIdentity,
        MigrationFailSettings,
        MigrationFailItems,
        UpdatedKeyScreen,
        TryAgain,

        InviteScreen,
        InviteAccept,
        InviteAcceptSuccess,
        DeclineInvitation,
        InviteFailed,
        InviteDeclineFailed,
        ContactSupport,

        OwnerRemoveAccessSuccess,
        OwnerRemoveAccessFail,
        AcceptSuccess,
        AcceptFail,
        DeclineSuccess,
        DeclineFail,
        RemoveFromSideBarSuccess,
        RemoveFromSideBarFail,

        ViewOnlyNotificationClose, 

        SyncFailExportAndSync,
        SyncFailSyncWithoutSaving,
        SyncFailCancel,

        ManageLeaveLocker,
        LeaveLockerSuccess,
        LeaveLockerFail,

        EmailValidated,
        EmailDeleted,
        ShareSuccess,
        ShareFail,
        UsersCountPerTime,
        ManageShareDone,
        LoadSharedLockers,

        /// <summary>
        /// New actions belong here, after the last member, to keep existing numbers stable.
        /// </summary>
        UseBiometrics,
        Close,
        CloseReadonlyBanner,
        Opened,

        // Read by 016's services of another version (EvriLix.Analytics.Services); new values, not aliases,
        // since FireEvent sends the names (ToString).
        LockerSharedAcceptFail,
        LockerSharedAcceptPass,
        LockerSharedDeclineFail,
        LockerSharedDeclinePass,
        LockerSharedLeaveFail,
        LockerSharedLeavePass,
        LockerSharedOwnerRemoveFail,
        LockerSharedOwnerRemovePass,
        LockerSharedCreateFail,
        LockerSharedCreatePass,
        LockerStartFailOpen,

        // Read by 035's KeyChainCreateService (an Iterable event once the master password is set).
        AccountMasterPasswordSetSuccess,
        // Sent by 049's sync handler when a sync reports a checksum error.
        checksumError,

        // Read by 016's topic services (EvriLix.Analytics.Services.Topics) where no action above is theirs.
        ShareFileViaLinkOpenTabFromAction,
        ShareLockerViaLinkTabOpened,
        ShareLockerViaLinkModalGenerateLink,
        ShareLockerViaLinkOnGenerateLinkSuccess,
        ShareLockerViaLinkOnGenerateLinkFail,
        ShareFileLinkScreenViewed,
        ShareLockerViaLinkScreenClose,
        ShareLockerViaLinkScreenDone,
        GenerateLinkScreenDoneCopyToClipboard,
        GenerateLinkScreenDoneCopySecurityCodeToClipboard,
        DeleteLinkOnGenerateLink,
        DeleteLinkOnGenerateLinkSuccess,
        DeleteLinkOnGenerateLinkFail,
        WelcomeScreenDisplayed,
        WelcomeScreenOnboardingStarted,
        WelcomeScreenOnboardingSkipped,
        OnboardingPopupDisplayed,
        OnboardingPopupActionDone,
        OnboardingPopupSkipped,
        OnboardingClosed,
        OnboardingDone,
        // Read by 016's locker, file and share topic services (EvriLix.Analytics.Services.FileSystem, .Topics).
        AddFile, AddFileDialog, ChangeSyncSettings, CloudLockerVersion, ConvertLocalToCloudIntent, ConvertLocalToCloudSuccess,
        ConvertSyncSettings, CopyOut, CountSharedLockersAccessible, Create, CreateLockerAttempt, CreateLockerFailure, DeleteFile,
        DeleteLockerAttempt, DeleteShareEmail, ExportDecrypted, FileListSearchAction, GetSharedUsersCount, ImportFolder,
        MountLockerFailure, Open, OpenLockerSuccess, PermissionChangeFail, PermissionChangeSuccessful, ShareAcceptInvite,
        ShareAcceptInviteFromTray, ShareCloseReadOnlyNotification, ShareDeclineInvite, ShareDeclineInviteFromTray,
        ShareInviteUserClicked, ShareLockerFailed, ShareLockerLeave, ShareLockerLeaveFailed, ShareLockerLeaveSucceeded,
        ShareLockerResult, ShareManagementClose, ShareRemoveConfirmation, ShareRemoveConfirmationSucceeded, ShareRemoveFromSideBar,
        ShareRemoveFromSideBarFromTray, ShareScreenViewed, SyncIgnore, TabActionOpened,
        // Read by 016's DirivEventsService and LockerMigrationEventsService.
        DirivService, DirivServiceStart, DirivServiceSuccess, V1LockerAutoDeleteImprovements, V1LockerAutoDeleteFilesLeft,
        LockersOutdatedV1, LockersOutdatedV2, LockersOutdatedV2V1, UpdateLockers, UpdateLockersToolTip, UpdateLockersAfterFail,
        LockersUpdating, SingleLockerMigrationSuccess, MigrationFailure, MigrationTryAgain, DownloadV1Locker, SuccessfulV1Download,
        FailedV1Download,
        // Read by 016's FileEventsService (local lockers' file events).
        FilePreviewOpenFile, ItemsExport, ItemsExportSuccess, LockerAddFile, LockerAddFileSuccess, LockerAddFileTap, LockerCopyTap,
        LockerCreateNewFolderSuccess, LockerDeleteLocationTap, LockerDeleteLocationTapConfirm, LockerImportFolderTap,
        // Read by 046's UpgradeViewModel (the upgrade prompt of a free user).
        FreemiumPopupOpened, AfterServerCheck,
    }

    /// <summary>
    /// Default is 0, so an unset category reads as Default.
    /// </summary>
    public enum AnalyticsCategory
    {
        /// <summary>
        /// Implicit numbering starts at 0 here, unlike AnalyticsAction which starts at 1.
        /// </summary>
        Default,
        UserOnboarding,
        FileManagement,
        CloudFileManagement,
        FileSharing,
        ManageSettings,
        Feedback,
        ForceUpdate,
        KeychainIdentityItemsMigration,
        BusinessInvite,
        LockerShare,
        Alert,
        FileExplorer,
        CloudSecuredLocker,
        LocalSecuredLocker,

        // Read by 016's services of another version (EvriLix.Analytics.Services); new values, not aliases,
        // since FireEvent sends the names (ToString).
        Locker,
        UserJourney,
        UserManage,
        // 049's sync handler's category for sync errors.
        syncErrors,
        // Read by 016's topic services (EvriLix.Analytics.Services.Topics).
        Subscription,
        Auth,
        RecoveryKeyManage,
        Sync,
        ErrorEvents,
        // Read by 016's locker, file, share and migration topic services.
        Sharing, Local, Files, FileSystem, Cloud, V1Migration, LockerFolderViewTap, Signup,
        // Read by 046's UpgradeViewModel.
        Freemium,
    }

    /// <summary>
    /// Labels are numbered from 0 in declaration order; reordering changes their values.
    /// </summary>
    public enum AnalyticsLabel
    {
        CloudAndLocally,
        CloudOnly,
        TopMenu,
        Yes,
        No,
        On,
        Off,
        Original,
        Copy,
        ContextMenu,
        Folder,
        ConvertToLocker,
        Premium,
        Free,
        UnknownError,
        Business,
        Decline,
        Accept,
        DeclineInvitation,
        Cancel,
        PreviewPanel,
        InsideOrg,
        OutsideOrg,
        B2cUser,
        NonExisting,
        ShareList,
        IntroScreen,

        // Read by 016's services of another version (EvriLix.Analytics.Services); new values, not aliases,
        // since FireEvent sends the names (ToString).
        OpenLockerFailedSupportClicked,
        // Read by 016's UserOnboardingEventsService: an onboarding popup not started from the welcome screen.
        OnboardingStandard,
        // Read by 016's SyncEventsService: a sync error that came with no text.
        Restricted,
        // Read by 016's locker, file and share topic services.
        ButtonClick, ChangeSyncSettingCloudLocally, ChangeSyncSettingsCloudOnly, LocalAndCloud, LockerLeaveFromShareList,
        LockerManageShareFromContextMenu, LockerManageShareFromPreviewPanel, LockerManageShareFromTopMenu, ManageShareDuplicatedEmail,
        ManageShareExistingEmail, ManageShareLockerKey, ManageShareRemovedContact, ManageShareSuccess, MoveButtonClick,
        Owner, Editor, Viewer, Move,
    }
}
