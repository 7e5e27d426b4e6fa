using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace EvriLix.Data.Languages
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [DebuggerNonUserCode]
    public class Strings
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Strings()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("EvriLix.Data.Languages.Strings", typeof(Strings).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        public static string AccessManagementWarningOwner => ResourceManager.GetString("AccessManagementWarningOwner", resourceCulture);

        public static string AccessManagementWarningReadonly => ResourceManager.GetString("AccessManagementWarningReadonly", resourceCulture);

        public static string AccessNotAllowedSyncError => ResourceManager.GetString("AccessNotAllowedSyncError", resourceCulture);

        public static string AddFilesToYourLocker => ResourceManager.GetString("AddFilesToYourLocker", resourceCulture);

        public static string AddFoldersToYourLocker => ResourceManager.GetString("AddFoldersToYourLocker", resourceCulture);

        public static string AfterUpdateRebootPrompt => ResourceManager.GetString("AfterUpdateRebootPrompt", resourceCulture);

        public static string AfterUpdateRestartPrompt => ResourceManager.GetString("AfterUpdateRestartPrompt", resourceCulture);

        public static string AutoLockText => ResourceManager.GetString("AutoLockText", resourceCulture);

        public static string BlacklistedError => ResourceManager.GetString("BlacklistedError", resourceCulture);

        public static string Calculating => ResourceManager.GetString("Calculating", resourceCulture);

        public static string CalvoTraAuthenticationError => ResourceManager.GetString("CalvoTraAuthenticationError", resourceCulture);

        public static string CanNotRetrieveKeys => ResourceManager.GetString("CanNotRetrieveKeys", resourceCulture);

        public static string CancelledLockerCreation => ResourceManager.GetString("CancelledLockerCreation", resourceCulture);

        public static string CannotConvertLocker => ResourceManager.GetString("CannotConvertLocker", resourceCulture);

        public static string CannotConvert_FileOpInProgress => ResourceManager.GetString("CannotConvert_FileOpInProgress", resourceCulture);

        public static string CannotConvert_SyncInprogress => ResourceManager.GetString("CannotConvert_SyncInprogress", resourceCulture);

        public static string CannotCreateDirError => ResourceManager.GetString("CannotCreateDirError", resourceCulture);

        public static string CannotCreateFileTryAgain => ResourceManager.GetString("CannotCreateFileTryAgain", resourceCulture);

        public static string CannotDeleteTryAgain => ResourceManager.GetString("CannotDeleteTryAgain", resourceCulture);

        public static string CannotDownloadFile => ResourceManager.GetString("CannotDownloadFile", resourceCulture);

        public static string CannotDownloadLocker => ResourceManager.GetString("CannotDownloadLocker", resourceCulture);

        public static string CannotDownloadOffloadedFile => ResourceManager.GetString("CannotDownloadOffloadedFile", resourceCulture);

        public static string CannotLocateFileForDeletion => ResourceManager.GetString("CannotLocateFileForDeletion", resourceCulture);

        public static string CannotOpenFileTryAgain => ResourceManager.GetString("CannotOpenFileTryAgain", resourceCulture);

        public static string CannotOverrideExistingLocker => ResourceManager.GetString("CannotOverrideExistingLocker", resourceCulture);

        public static string CannotReachServerError => ResourceManager.GetString("CannotReachServerError", resourceCulture);

        public static string CannotReadFileDataTryAgain => ResourceManager.GetString("CannotReadFileDataTryAgain", resourceCulture);

        public static string CannotRenameFilePathTooLong => ResourceManager.GetString("CannotRenameFilePathTooLong", resourceCulture);

        public static string CannotRenameFolderPathTooLong => ResourceManager.GetString("CannotRenameFolderPathTooLong", resourceCulture);

        public static string CannotRenameReadOnly => ResourceManager.GetString("CannotRenameReadOnly", resourceCulture);

        public static string CannotShare => ResourceManager.GetString("CannotShare", resourceCulture);

        public static string CannotSyncFileNameWithADot => ResourceManager.GetString("CannotSyncFileNameWithADot", resourceCulture);

        public static string CannotSyncReadOnly => ResourceManager.GetString("CannotSyncReadOnly", resourceCulture);

        public static string CannotSyncRelaunchApp => ResourceManager.GetString("CannotSyncRelaunchApp", resourceCulture);

        public static string CannotVerifyFileSyncStatus => ResourceManager.GetString("CannotVerifyFileSyncStatus", resourceCulture);

        public static string CannotVerifyLockerSyncStatus => ResourceManager.GetString("CannotVerifyLockerSyncStatus", resourceCulture);

        public static string CheckForUpdates => ResourceManager.GetString("CheckForUpdates", resourceCulture);

        public static string CheckPermissionsOnFolder => ResourceManager.GetString("CheckPermissionsOnFolder", resourceCulture);

        public static string CheckPermissionsOnLocker => ResourceManager.GetString("CheckPermissionsOnLocker", resourceCulture);

        public static string CheckingFiles => ResourceManager.GetString("CheckingFiles", resourceCulture);

        public static string ChooseFolder => ResourceManager.GetString("ChooseFolder", resourceCulture);

        public static string ChooseLocation => ResourceManager.GetString("ChooseLocation", resourceCulture);

        public static string ChooseLockerToOpen => ResourceManager.GetString("ChooseLockerToOpen", resourceCulture);

        public static string ChooseYourOrganization => ResourceManager.GetString("ChooseYourOrganization", resourceCulture);

        public static string CloudAppService_MakeLocalFail_Error => ResourceManager.GetString("CloudAppService_MakeLocalFail_Error", resourceCulture);

        public static string CloudAppService_MakeLocalKeyNotFound_Error => ResourceManager.GetString("CloudAppService_MakeLocalKeyNotFound_Error", resourceCulture);

        public static string CloudAppService_MakeLocalNoInternet_Error => ResourceManager.GetString("CloudAppService_MakeLocalNoInternet_Error", resourceCulture);

        public static string CloudAppService_MakeLocal_Error => ResourceManager.GetString("CloudAppService_MakeLocal_Error", resourceCulture);

        public static string CloudErrorFolder => ResourceManager.GetString("CloudErrorFolder", resourceCulture);

        public static string CloudOnlyItems => ResourceManager.GetString("CloudOnlyItems", resourceCulture);

        public static string CloudOnlyItemsExplanation => ResourceManager.GetString("CloudOnlyItemsExplanation", resourceCulture);

        public static string CloudSystrayServiceDeleteLockerError => ResourceManager.GetString("CloudSystrayServiceDeleteLockerError", resourceCulture);

        public static string CloudUsage => ResourceManager.GetString("CloudUsage", resourceCulture);

        public static string ConvertLockerFailedTryAgain => ResourceManager.GetString("ConvertLockerFailedTryAgain", resourceCulture);

        public static string ConvertToCloudHeader => ResourceManager.GetString("ConvertToCloudHeader", resourceCulture);

        public static string ConvertToCloudMenu => ResourceManager.GetString("ConvertToCloudMenu", resourceCulture);

        public static string ConvertToCloudSubHeader => ResourceManager.GetString("ConvertToCloudSubHeader", resourceCulture);

        public static string ConvertToLocalHeader => ResourceManager.GetString("ConvertToLocalHeader", resourceCulture);

        public static string ConvertToLocalMenu => ResourceManager.GetString("ConvertToLocalMenu", resourceCulture);

        public static string ConvertToLocalSubHeader => ResourceManager.GetString("ConvertToLocalSubHeader", resourceCulture);

        public static string ConvertingToCloudLocker => ResourceManager.GetString("ConvertingToCloudLocker", resourceCulture);

        public static string ConvertingToLocalLocker => ResourceManager.GetString("ConvertingToLocalLocker", resourceCulture);

        public static string ConvertingToLocker => ResourceManager.GetString("ConvertingToLocker", resourceCulture);

        public static string Copy => ResourceManager.GetString("Copy", resourceCulture);

        public static string CouldNotCreateLocker => ResourceManager.GetString("CouldNotCreateLocker", resourceCulture);

        public static string CouldNotNavigateToLink => ResourceManager.GetString("CouldNotNavigateToLink", resourceCulture);

        public static string CouldNotRenameSelectedItem => ResourceManager.GetString("CouldNotRenameSelectedItem", resourceCulture);

        public static string CouldNotSaveRecoveryInfo => ResourceManager.GetString("CouldNotSaveRecoveryInfo", resourceCulture);

        public static string CouldntCopyMoveFiles => ResourceManager.GetString("CouldntCopyMoveFiles", resourceCulture);

        public static string CouldntSyncErrorTryAgain => ResourceManager.GetString("CouldntSyncErrorTryAgain", resourceCulture);

        public static string CouldntSyncErrorTryAgainOrContactSupport => ResourceManager.GetString("CouldntSyncErrorTryAgainOrContactSupport", resourceCulture);

        public static string CouldntUploadSyncError => ResourceManager.GetString("CouldntUploadSyncError", resourceCulture);

        public static string DateColumnName => ResourceManager.GetString("DateColumnName", resourceCulture);

        public static string DeclineMultipleOrganizationsInvitations => ResourceManager.GetString("DeclineMultipleOrganizationsInvitations", resourceCulture);

        public static string DeclineMultipleOrganizationsInvitationsDescription => ResourceManager.GetString("DeclineMultipleOrganizationsInvitationsDescription", resourceCulture);

        public static string DefaultSyncError => ResourceManager.GetString("DefaultSyncError", resourceCulture);

        public static string DeleteLockerFailedTryAgain => ResourceManager.GetString("DeleteLockerFailedTryAgain", resourceCulture);

        public static string DeleteLockerHeader => ResourceManager.GetString("DeleteLockerHeader", resourceCulture);

        public static string DeleteLockerMenu => ResourceManager.GetString("DeleteLockerMenu", resourceCulture);

        public static string DestinationPathIsTooLong => ResourceManager.GetString("DestinationPathIsTooLong", resourceCulture);

        public static string DirectoryDoesntExistError => ResourceManager.GetString("DirectoryDoesntExistError", resourceCulture);

        public static string DirectoryIsUsedForCloudLockersOnly => ResourceManager.GetString("DirectoryIsUsedForCloudLockersOnly", resourceCulture);

        public static string DisabledShareForOlderLockerVersions => ResourceManager.GetString("DisabledShareForOlderLockerVersions", resourceCulture);

        public static string DownloadSyncError => ResourceManager.GetString("DownloadSyncError", resourceCulture);

        public static string EmailAlreadyAdded => ResourceManager.GetString("EmailAlreadyAdded", resourceCulture);

        public static string EmailInvalid => ResourceManager.GetString("EmailInvalid", resourceCulture);

        public static string EmailValidationFailed => ResourceManager.GetString("EmailValidationFailed", resourceCulture);

        public static string Empty => ResourceManager.GetString("Empty", resourceCulture);

        public static string EmptyStateBlockText => ResourceManager.GetString("EmptyStateBlockText", resourceCulture);

        public static string EmptyTrashBinActionBody => ResourceManager.GetString("EmptyTrashBinActionBody", resourceCulture);

        public static string EmptyTrashBinActionHeader => ResourceManager.GetString("EmptyTrashBinActionHeader", resourceCulture);

        public static string Error => ResourceManager.GetString("Error", resourceCulture);

        public static string ErrorConnectingToUpdateServiceText => ResourceManager.GetString("ErrorConnectingToUpdateServiceText", resourceCulture);

        public static string EvriLixIsUpToDate => ResourceManager.GetString("EvriLixIsUpToDate", resourceCulture);

        public static string EvriLixTitle => ResourceManager.GetString("EvriLixTitle", resourceCulture);

        public static string ExtensionRestoreProgressStatus => ResourceManager.GetString("ExtensionRestoreProgressStatus", resourceCulture);

        public static string FailedCreateLocker => ResourceManager.GetString("FailedCreateLocker", resourceCulture);

        public static string FailedDragAndDrop => ResourceManager.GetString("FailedDragAndDrop", resourceCulture);

        public static string FailedLockerInitialization => ResourceManager.GetString("FailedLockerInitialization", resourceCulture);

        public static string FailedRetrievingContainerConfig => ResourceManager.GetString("FailedRetrievingContainerConfig", resourceCulture);

        public static string FailedToAuthUser => ResourceManager.GetString("FailedToAuthUser", resourceCulture);

        public static string FailedToChangeMP => ResourceManager.GetString("FailedToChangeMP", resourceCulture);

        public static string FailedToCreateLocker => ResourceManager.GetString("FailedToCreateLocker", resourceCulture);

        public static string FailedToCreateMP => ResourceManager.GetString("FailedToCreateMP", resourceCulture);

        public static string FailedToCreateUserKeys => ResourceManager.GetString("FailedToCreateUserKeys", resourceCulture);

        public static string FailedToExportDecryptedFiles => ResourceManager.GetString("FailedToExportDecryptedFiles", resourceCulture);

        public static string FailedToFixItemsLabel => ResourceManager.GetString("FailedToFixItemsLabel", resourceCulture);

        public static string FailedToLeaveLocker => ResourceManager.GetString("FailedToLeaveLocker", resourceCulture);

        public static string FailedToLoadSharingInfo => ResourceManager.GetString("FailedToLoadSharingInfo", resourceCulture);

        public static string FailedToMount => ResourceManager.GetString("FailedToMount", resourceCulture);

        public static string FailedToRemoveLocker => ResourceManager.GetString("FailedToRemoveLocker", resourceCulture);

        public static string FailedToRemovePersistedCredentials => ResourceManager.GetString("FailedToRemovePersistedCredentials", resourceCulture);

        public static string FailedToRenameFileAlreadyExists => ResourceManager.GetString("FailedToRenameFileAlreadyExists", resourceCulture);

        public static string FailedToRetrieveSharedUsersList => ResourceManager.GetString("FailedToRetrieveSharedUsersList", resourceCulture);

        public static string FailedToSendUserInvitations => ResourceManager.GetString("FailedToSendUserInvitations", resourceCulture);

        public static string FailedToShareLocker => ResourceManager.GetString("FailedToShareLocker", resourceCulture);

        public static string FailedToUnshare => ResourceManager.GetString("FailedToUnshare", resourceCulture);

        public static string FailedToUpdateUserKeys => ResourceManager.GetString("FailedToUpdateUserKeys", resourceCulture);

        public static string FailedWritingToContainerKeysFile => ResourceManager.GetString("FailedWritingToContainerKeysFile", resourceCulture);

        public static string FileConflict => ResourceManager.GetString("FileConflict", resourceCulture);

        public static string FileIsHidden => ResourceManager.GetString("FileIsHidden", resourceCulture);

        public static string FileIsInUse => ResourceManager.GetString("FileIsInUse", resourceCulture);

        public static string FileNameContainsInvalidCharacters => ResourceManager.GetString("FileNameContainsInvalidCharacters", resourceCulture);

        public static string FileNameHasATrailingSpace => ResourceManager.GetString("FileNameHasATrailingSpace", resourceCulture);

        public static string FileNameIsReserved => ResourceManager.GetString("FileNameIsReserved", resourceCulture);

        public static string FileNameIsTooLong => ResourceManager.GetString("FileNameIsTooLong", resourceCulture);

        public static string FileNameNotSupported => ResourceManager.GetString("FileNameNotSupported", resourceCulture);

        public static string FileNamePatternNotSupported => ResourceManager.GetString("FileNamePatternNotSupported", resourceCulture);

        public static string FileNamesLocalAndOnCloudDoNotMatch => ResourceManager.GetString("FileNamesLocalAndOnCloudDoNotMatch", resourceCulture);

        public static string FileOperationGenericError => ResourceManager.GetString("FileOperationGenericError", resourceCulture);

        public static string FileTooLargeOverXError => ResourceManager.GetString("FileTooLargeOverXError", resourceCulture);

        public static string FileTypeNotSupported => ResourceManager.GetString("FileTypeNotSupported", resourceCulture);

        public static string FileWasDeletedDuringUpload => ResourceManager.GetString("FileWasDeletedDuringUpload", resourceCulture);

        public static string FileWasModifiedDuringUpload => ResourceManager.GetString("FileWasModifiedDuringUpload", resourceCulture);

        public static string FilesInsideLockerAreInUse => ResourceManager.GetString("FilesInsideLockerAreInUse", resourceCulture);

        public static string FixBrokenChecksumLockerMenuItemAutomationId => ResourceManager.GetString("FixBrokenChecksumLockerMenuItemAutomationId", resourceCulture);

        public static string FixItemsLabel => ResourceManager.GetString("FixItemsLabel", resourceCulture);

        public static string FixingLockersLabel => ResourceManager.GetString("FixingLockersLabel", resourceCulture);

        public static string HardDeleteConfirmationBody => ResourceManager.GetString("HardDeleteConfirmationBody", resourceCulture);

        public static string HardDeleteConfirmationHeader => ResourceManager.GetString("HardDeleteConfirmationHeader", resourceCulture);

        public static string Incorrect => ResourceManager.GetString("Incorrect", resourceCulture);

        public static string IncorrectContentType => ResourceManager.GetString("IncorrectContentType", resourceCulture);

        public static string IncorrectInput => ResourceManager.GetString("IncorrectInput", resourceCulture);

        public static string InitializationFailedPleaseRestart => ResourceManager.GetString("InitializationFailedPleaseRestart", resourceCulture);

        public static string InvalidEmailFormat => ResourceManager.GetString("InvalidEmailFormat", resourceCulture);

        public static string InvalidEmailsFormat => ResourceManager.GetString("InvalidEmailsFormat", resourceCulture);

        public static string InvalidLaunchArgsError => ResourceManager.GetString("InvalidLaunchArgsError", resourceCulture);

        public static string InvalidLaunchCommandExceptionMessage => ResourceManager.GetString("InvalidLaunchCommandExceptionMessage", resourceCulture);

        public static string InvalidOperationCannotCreateFile => ResourceManager.GetString("InvalidOperationCannotCreateFile", resourceCulture);

        public static string InvalidPasswordLong => ResourceManager.GetString("InvalidPasswordLong", resourceCulture);

        public static string InvalidRecoveryKey => ResourceManager.GetString("InvalidRecoveryKey", resourceCulture);

        public static string InvitationToJoinOrganization => ResourceManager.GetString("InvitationToJoinOrganization", resourceCulture);

        public static string IssuesAccessingMountPoint => ResourceManager.GetString("IssuesAccessingMountPoint", resourceCulture);

        public static string ItemYouTryingToAddAreAlreadyEncrypted => ResourceManager.GetString("ItemYouTryingToAddAreAlreadyEncrypted", resourceCulture);

        public static string ItemsFixedLabel => ResourceManager.GetString("ItemsFixedLabel", resourceCulture);

        public static string KeyCopied => ResourceManager.GetString("KeyCopied", resourceCulture);

        public static string KeysAreNotAvailable => ResourceManager.GetString("KeysAreNotAvailable", resourceCulture);

        public static string KeysAreNotStoredLocally => ResourceManager.GetString("KeysAreNotStoredLocally", resourceCulture);

        public static string LeaveLockerConfirmationHeader => ResourceManager.GetString("LeaveLockerConfirmationHeader", resourceCulture);

        public static string Loading => ResourceManager.GetString("Loading", resourceCulture);

        public static string LocalEmptyStateBlockText => ResourceManager.GetString("LocalEmptyStateBlockText", resourceCulture);

        public static string LockFailure => ResourceManager.GetString("LockFailure", resourceCulture);

        public static string LockerCantBeCreatedInExistingLocker => ResourceManager.GetString("LockerCantBeCreatedInExistingLocker", resourceCulture);

        public static string LockerConfigNotFound => ResourceManager.GetString("LockerConfigNotFound", resourceCulture);

        public static string LockerConfigReadError => ResourceManager.GetString("LockerConfigReadError", resourceCulture);

        public static string LockerDeleteFailOperationsInProgress => ResourceManager.GetString("LockerDeleteFailOperationsInProgress", resourceCulture);

        public static string LockerDirivFixErrorSingle => ResourceManager.GetString("LockerDirivFixErrorSingle", resourceCulture);

        public static string LockerDirivFixErrorWithString => ResourceManager.GetString("LockerDirivFixErrorWithString", resourceCulture);

        public static string LockerIsNotSelected => ResourceManager.GetString("LockerIsNotSelected", resourceCulture);

        public static string LockerNotFound => ResourceManager.GetString("LockerNotFound", resourceCulture);

        public static string LockerRenamedFailed => ResourceManager.GetString("LockerRenamedFailed", resourceCulture);

        public static string LockerSharingHeader => ResourceManager.GetString("LockerSharingHeader", resourceCulture);

        public static string LockerUnmountFailedTryAgain => ResourceManager.GetString("LockerUnmountFailedTryAgain", resourceCulture);

        public static string LockerVersionOutOfDate => ResourceManager.GetString("LockerVersionOutOfDate", resourceCulture);

        public static string LockerWithThisNameAlreadyExists => ResourceManager.GetString("LockerWithThisNameAlreadyExists", resourceCulture);

        public static string LockersFailedToLoadProperlyMessage => ResourceManager.GetString("LockersFailedToLoadProperlyMessage", resourceCulture);

        public static string LockersLocationChangeError => ResourceManager.GetString("LockersLocationChangeError", resourceCulture);

        public static string LockersLocationChangeErrorSubText => ResourceManager.GetString("LockersLocationChangeErrorSubText", resourceCulture);

        public static string LockersLocationChangeSuccess => ResourceManager.GetString("LockersLocationChangeSuccess", resourceCulture);

        public static string LockersLocationNotEnoughSpaceHeader => ResourceManager.GetString("LockersLocationNotEnoughSpaceHeader", resourceCulture);

        public static string LockersLocationNotEnoughSpaceSubHeader => ResourceManager.GetString("LockersLocationNotEnoughSpaceSubHeader", resourceCulture);

        public static string LockersLocationOldPathSelected => ResourceManager.GetString("LockersLocationOldPathSelected", resourceCulture);

        public static string LogOutFailure => ResourceManager.GetString("LogOutFailure", resourceCulture);

        public static string LoginSessionNotValid => ResourceManager.GetString("LoginSessionNotValid", resourceCulture);

        public static string LostConnectionSyncError => ResourceManager.GetString("LostConnectionSyncError", resourceCulture);

        public static string LowDiskSpaceError => ResourceManager.GetString("LowDiskSpaceError", resourceCulture);

        public static string MenuLockers => ResourceManager.GetString("MenuLockers", resourceCulture);

        public static string MenuLogOut => ResourceManager.GetString("MenuLogOut", resourceCulture);

        public static string MenuQuitEvriLix => ResourceManager.GetString("MenuQuitEvriLix", resourceCulture);

        public static string MigrationFailedToDownloadLocker => ResourceManager.GetString("MigrationFailedToDownloadLocker", resourceCulture);

        public static string MigrationFailedToast => ResourceManager.GetString("MigrationFailedToast", resourceCulture);

        public static string MigrationFinishedToast => ResourceManager.GetString("MigrationFinishedToast", resourceCulture);

        public static string MigrationLockerDownloadSuccess => ResourceManager.GetString("MigrationLockerDownloadSuccess", resourceCulture);

        public static string MigrationProgressToastText => ResourceManager.GetString("MigrationProgressToastText", resourceCulture);

        public static string MissingDecryptionKeyError => ResourceManager.GetString("MissingDecryptionKeyError", resourceCulture);

        public static string MixedItems => ResourceManager.GetString("MixedItems", resourceCulture);

        public static string MixedItemsExplanation => ResourceManager.GetString("MixedItemsExplanation", resourceCulture);

        public static string Move => ResourceManager.GetString("Move", resourceCulture);

        public static string MpRecoveryFailedError => ResourceManager.GetString("MpRecoveryFailedError", resourceCulture);

        public static string NameColumnName => ResourceManager.GetString("NameColumnName", resourceCulture);

        public static string NameTooLongError => ResourceManager.GetString("NameTooLongError", resourceCulture);

        public static string NewLocker => ResourceManager.GetString("NewLocker", resourceCulture);

        public static string NewUpdatesAreWaitingToBeSynced => ResourceManager.GetString("NewUpdatesAreWaitingToBeSynced", resourceCulture);

        public static string NewVersionAvailable => ResourceManager.GetString("NewVersionAvailable", resourceCulture);

        public static string NoInternetConnection => ResourceManager.GetString("NoInternetConnection", resourceCulture);

        public static string NoItemsSelected => ResourceManager.GetString("NoItemsSelected", resourceCulture);

        public static string NoLockerLoaded => ResourceManager.GetString("NoLockerLoaded", resourceCulture);

        public static string NoLockers => ResourceManager.GetString("NoLockers", resourceCulture);

        public static string NoNewUpdatesYet => ResourceManager.GetString("NoNewUpdatesYet", resourceCulture);

        public static string NoPermissionsForFolder => ResourceManager.GetString("NoPermissionsForFolder", resourceCulture);

        public static string NotConnectedToInternet => ResourceManager.GetString("NotConnectedToInternet", resourceCulture);

        public static string NotEnoughSpaceError => ResourceManager.GetString("NotEnoughSpaceError", resourceCulture);

        public static string NotEnoughSpaceOnCloud => ResourceManager.GetString("NotEnoughSpaceOnCloud", resourceCulture);

        public static string NpsFormSubmitFailureToast => ResourceManager.GetString("NpsFormSubmitFailureToast", resourceCulture);

        public static string NpsFormSubmitSuccessToast => ResourceManager.GetString("NpsFormSubmitSuccessToast", resourceCulture);

        public static string OAuthAttemptNotFound => ResourceManager.GetString("OAuthAttemptNotFound", resourceCulture);

        public static string OauthAttemptAlreadyProcessed => ResourceManager.GetString("OauthAttemptAlreadyProcessed", resourceCulture);

        public static string Ok => ResourceManager.GetString("Ok", resourceCulture);

        public static string OnEvriLixCloud => ResourceManager.GetString("OnEvriLixCloud", resourceCulture);

        public static string OnMyPC => ResourceManager.GetString("OnMyPC", resourceCulture);

        public static string OnlyYou => ResourceManager.GetString("OnlyYou", resourceCulture);

        public static string OpenEvriLix => ResourceManager.GetString("OpenEvriLix", resourceCulture);

        public static string OperationProgressNumberFilesFoundText => ResourceManager.GetString("OperationProgressNumberFilesFoundText", resourceCulture);

        public static string OperationTimedOut => ResourceManager.GetString("OperationTimedOut", resourceCulture);

        public static string OrganizationInviteDeclineApproveDescription => ResourceManager.GetString("OrganizationInviteDeclineApproveDescription", resourceCulture);

        public static string OrganizationInviteDeclineApproveTitle => ResourceManager.GetString("OrganizationInviteDeclineApproveTitle", resourceCulture);

        public static string OrganizationUserLimitReached => ResourceManager.GetString("OrganizationUserLimitReached", resourceCulture);

        public static string PasswordEmpty => ResourceManager.GetString("PasswordEmpty", resourceCulture);

        public static string PasswordsDoNotMatch => ResourceManager.GetString("PasswordsDoNotMatch", resourceCulture);

        public static string PathTooLongError => ResourceManager.GetString("PathTooLongError", resourceCulture);

        public static string PaymentNotReceived => ResourceManager.GetString("PaymentNotReceived", resourceCulture);

        public static string PercentDone => ResourceManager.GetString("PercentDone", resourceCulture);

        public static string PermissionDeniedCheckPermissions => ResourceManager.GetString("PermissionDeniedCheckPermissions", resourceCulture);

        public static string PleaseCheckYourInternetConnectionAndTryAgain => ResourceManager.GetString("PleaseCheckYourInternetConnectionAndTryAgain", resourceCulture);

        public static string PopupGotIt => ResourceManager.GetString("PopupGotIt", resourceCulture);

        public static string Preparing => ResourceManager.GetString("Preparing", resourceCulture);

        public static string ProblemsSyncingFiles => ResourceManager.GetString("ProblemsSyncingFiles", resourceCulture);

        public static string ProcessingLockerFiles => ResourceManager.GetString("ProcessingLockerFiles", resourceCulture);

        public static string ProgressBar_Progress_Percentage => ResourceManager.GetString("ProgressBar_Progress_Percentage", resourceCulture);

        public static string ReadOnlySyncError => ResourceManager.GetString("ReadOnlySyncError", resourceCulture);

        public static string ReadonlyTooltip => ResourceManager.GetString("ReadonlyTooltip", resourceCulture);

        public static string RecoveryKeyLengthMessage => ResourceManager.GetString("RecoveryKeyLengthMessage", resourceCulture);

        public static string RecoveryViewHeader => ResourceManager.GetString("RecoveryViewHeader", resourceCulture);

        public static string RecoveryViewSubHeader => ResourceManager.GetString("RecoveryViewSubHeader", resourceCulture);

        public static string RemoveFromSidebarMenu => ResourceManager.GetString("RemoveFromSidebarMenu", resourceCulture);

        public static string RemoveUserFromSharesConfirmationHeader => ResourceManager.GetString("RemoveUserFromSharesConfirmationHeader", resourceCulture);

        public static string RenameLockerMenu => ResourceManager.GetString("RenameLockerMenu", resourceCulture);

        public static string ResetOperationRequiresInternet => ResourceManager.GetString("ResetOperationRequiresInternet", resourceCulture);

        public static string SaveCloudOnly => ResourceManager.GetString("SaveCloudOnly", resourceCulture);

        public static string SaveLocalAndCloud => ResourceManager.GetString("SaveLocalAndCloud", resourceCulture);

        public static string SearchPlaceholder => ResourceManager.GetString("SearchPlaceholder", resourceCulture);

        public static string SearchWatermark => ResourceManager.GetString("SearchWatermark", resourceCulture);

        public static string SelectLocker => ResourceManager.GetString("SelectLocker", resourceCulture);

        public static string SelectOutPutDir => ResourceManager.GetString("SelectOutPutDir", resourceCulture);

        public static string SelectedLockerNotFound => ResourceManager.GetString("SelectedLockerNotFound", resourceCulture);

        public static string SelectionIncludesRegularFolder => ResourceManager.GetString("SelectionIncludesRegularFolder", resourceCulture);

        public static string ServerErrorTryAgain => ResourceManager.GetString("ServerErrorTryAgain", resourceCulture);

        public static string SessionExpiredLoginAgain => ResourceManager.GetString("SessionExpiredLoginAgain", resourceCulture);

        public static string ShareFolderTitle => ResourceManager.GetString("ShareFolderTitle", resourceCulture);

        public static string SharedDirRemovedContactSupport => ResourceManager.GetString("SharedDirRemovedContactSupport", resourceCulture);

        public static string ShowInFileExplorerMenu => ResourceManager.GetString("ShowInFileExplorerMenu", resourceCulture);

        public static string SizeColumnName => ResourceManager.GetString("SizeColumnName", resourceCulture);

        public static string SomethingWentWrong => ResourceManager.GetString("SomethingWentWrong", resourceCulture);

        public static string SomethingWentWrongPleaseTryAgainLaterOrContactSupport => ResourceManager.GetString("SomethingWentWrongPleaseTryAgainLaterOrContactSupport", resourceCulture);

        public static string Sorry => ResourceManager.GetString("Sorry", resourceCulture);

        public static string StorageIsFullSyncError => ResourceManager.GetString("StorageIsFullSyncError", resourceCulture);

        public static string SymlinksNotSupportedSyncError => ResourceManager.GetString("SymlinksNotSupportedSyncError", resourceCulture);

        public static string SyncIssuesText => ResourceManager.GetString("SyncIssuesText", resourceCulture);

        public static string SyncSettingsHeader => ResourceManager.GetString("SyncSettingsHeader", resourceCulture);

        public static string SyncedItems => ResourceManager.GetString("SyncedItems", resourceCulture);

        public static string SyncedItemsExplanation => ResourceManager.GetString("SyncedItemsExplanation", resourceCulture);

        public static string Syncing => ResourceManager.GetString("Syncing", resourceCulture);

        public static string TheConfigFileFormatIsUnsupported => ResourceManager.GetString("TheConfigFileFormatIsUnsupported", resourceCulture);

        public static string TheDestinationIsSubfolderOfSource => ResourceManager.GetString("TheDestinationIsSubfolderOfSource", resourceCulture);

        public static string TheFileNameYouSpecifiedCouldNotBeUsed => ResourceManager.GetString("TheFileNameYouSpecifiedCouldNotBeUsed", resourceCulture);

        public static string TheFolderNameYouSpecifiedCouldNotBeUsed => ResourceManager.GetString("TheFolderNameYouSpecifiedCouldNotBeUsed", resourceCulture);

        public static string TheItemsAlreadyEncrypted => ResourceManager.GetString("TheItemsAlreadyEncrypted", resourceCulture);

        public static string TimedOutWhileCheckingUserStatus => ResourceManager.GetString("TimedOutWhileCheckingUserStatus", resourceCulture);

        public static string TrashBinDisabledButtonsToolTip => ResourceManager.GetString("TrashBinDisabledButtonsToolTip", resourceCulture);

        public static string TrashBinLabel => ResourceManager.GetString("TrashBinLabel", resourceCulture);

        public static string TryAgain => ResourceManager.GetString("TryAgain", resourceCulture);

        public static string TryAgainOrContactSupport => ResourceManager.GetString("TryAgainOrContactSupport", resourceCulture);

        public static string TypeColumnName => ResourceManager.GetString("TypeColumnName", resourceCulture);

        public static string UnableToUpdateHeader => ResourceManager.GetString("UnableToUpdateHeader", resourceCulture);

        public static string UnableToUpdateMessage => ResourceManager.GetString("UnableToUpdateMessage", resourceCulture);

        public static string UnauthorisedAccessError => ResourceManager.GetString("UnauthorisedAccessError", resourceCulture);

        public static string UnauthorisedGenericOperationError => ResourceManager.GetString("UnauthorisedGenericOperationError", resourceCulture);

        public static string UnexpectedSyncError => ResourceManager.GetString("UnexpectedSyncError", resourceCulture);

        public static string UnknownErrorTryAgain => ResourceManager.GetString("UnknownErrorTryAgain", resourceCulture);

        public static string UnsupportedFilesystemError => ResourceManager.GetString("UnsupportedFilesystemError", resourceCulture);

        public static string Untitled => ResourceManager.GetString("Untitled", resourceCulture);

        public static string UpToDate => ResourceManager.GetString("UpToDate", resourceCulture);

        public static string UpdateInstalled => ResourceManager.GetString("UpdateInstalled", resourceCulture);

        public static string UpdateRequiresAppShutdownHeader => ResourceManager.GetString("UpdateRequiresAppShutdownHeader", resourceCulture);

        public static string UpdateRequiresAppShutdownMessage => ResourceManager.GetString("UpdateRequiresAppShutdownMessage", resourceCulture);

        public static string UploadHandler_InternalSyncError => ResourceManager.GetString("UploadHandler_InternalSyncError", resourceCulture);

        public static string UserIsNotOnEvriLix => ResourceManager.GetString("UserIsNotOnEvriLix", resourceCulture);

        public static string UserNotFound => ResourceManager.GetString("UserNotFound", resourceCulture);

        public static string Version => ResourceManager.GetString("Version", resourceCulture);

        public static string Warning => ResourceManager.GetString("Warning", resourceCulture);

        public static string WeHaveSentEmailInvite => ResourceManager.GetString("WeHaveSentEmailInvite", resourceCulture);

        public static string WrongPassword => ResourceManager.GetString("WrongPassword", resourceCulture);

        public static string XItemsSelected => ResourceManager.GetString("XItemsSelected", resourceCulture);

        public static string XPeople => ResourceManager.GetString("XPeople", resourceCulture);

        public static string Yes => ResourceManager.GetString("Yes", resourceCulture);

        public static string YouHaveBeenAddedToOrganization => ResourceManager.GetString("YouHaveBeenAddedToOrganization", resourceCulture);

        public static string YourEvriLixIsUpToDate => ResourceManager.GetString("YourEvriLixIsUpToDate", resourceCulture);

        public static string YourVersionIs => ResourceManager.GetString("YourVersionIs", resourceCulture);
    }
}
