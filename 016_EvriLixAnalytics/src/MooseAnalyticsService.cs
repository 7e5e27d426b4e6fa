/*
 * Turns app events into calls on the native Moose analytics library, but only while the user's
 * share-stats setting is on. Each public Fire method reads that setting, picks a private helper
 * from its enum type, and returns the native result as parsed by ResultHelper. A disabled setting
 * or an unmatched type both give Unknown, so callers cannot tell them apart. An exception is
 * logged and returned as WrapperCaughtException. FireMooseSyncEvents groups a batch of cloud files
 * by direction and code, then fires one sync event per group through FireSyncEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvriLix.Analytics.Enums;
using EvriLix.Analytics.Interfaces;
using EvriLix.Analytics.LibMoose;
using EvriLix.Core.Analytics.Moose.Enums;
using EvriLix.Core.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Cloud;
using EvriLix.Logging;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Analytics
{
    /// <summary>
    /// The attribute arguments come from the app's own AppScope attribute, which is used as is.
    /// </summary>
    [AppScope(Scope.TaskFull, true, AppUsing.Tray)]
    public class MooseAnalyticsService : IMooseAnalyticsService
    {
        /// <summary>
        /// Every native send in this class passes this -1 in the same argument slot, and no call
        /// passes any other value there.
        /// </summary>
        private const int NO_DURATION = -1;
        /// <summary>
        /// The logger comes from the shared static initializer and is not injected, so only the
        /// settings manager is set through the constructor.
        /// </summary>
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();
        /// <summary>
        /// The settings manager is read again on every Fire call, so a change to the share-stats
        /// setting applies from the next event on.
        /// </summary>
        protected readonly IUserSettingsManager _userSettingsManager;

        public MooseAnalyticsService(IUserSettingsManager userSettingsManager)
        {
            _userSettingsManager = userSettingsManager;
        }

        #region Utility

        /// <summary>
        /// Builds one sync event for each direction and code pair. Files with Direction Out are
        /// counted per Code in failedFiles and sent as CloudSyncUpstream. Files with Direction In
        /// are counted in successFiles and sent as CloudSyncDownstream. Files with any other
        /// direction are left out of the counts but still add to files.Length. Example: 3 Out files
        /// with code A, 1 Out with B, 2 In with A and 1 of another direction give upstream (A,3)
        /// and (B,1), downstream (A,2), and a batch total of 7.
        /// </summary>
        public void FireMooseSyncEvents(SimplifiedNLCloudFile[] files)
        {
            // A null or empty batch, or share stats turned off, sends nothing. The setting is
            // checked again inside each FireSyncEvent call.
            if (!ShareStats() || files == null || files.Length == 0)
            {
                return;
            }

            var uploadedFiles = new List<SimplifiedNLCloudFile>();
            var downloadedFiles = new List<SimplifiedNLCloudFile>();

            foreach (var file in files)
            {
                if (file.Direction == DirectionEnum.Out)
                {
                    uploadedFiles.Add(file);
                }
                else if (file.Direction == DirectionEnum.In)
                {
                    downloadedFiles.Add(file);
                }
            }

            var failedFiles = new Dictionary<SyncErrorCode, int>();
            var successFiles = new Dictionary<SyncErrorCode, int>();

            // Each Code starts at 1 the first time it is seen and is incremented after that, so
            // every key holds how many files of this direction carry that code.
            foreach (var file in uploadedFiles.ToList())
            {
                if (failedFiles.ContainsKey(file.Code))
                {
                    failedFiles[file.Code] += 1;
                }
                else
                {
                    failedFiles.Add(file.Code, 1);
                }
            }

            foreach (var file in downloadedFiles.ToList())
            {
                if (successFiles.ContainsKey(file.Code))
                {
                    successFiles[file.Code] += 1;
                }
                else
                {
                    successFiles.Add(file.Code, 1);
                }
            }

            // Both loops send Failure status, an Automatic trigger and an empty byType, which
            // passes FireSyncEvent's null check. The per-code count goes in the
            // numberOfFilesSuccess slot, the other three counts are 0, and the batch total is
            // files.Length.
            foreach (var pair in failedFiles)
            {
                FireSyncEvent(MooseSyncEventType.CloudSyncUpstream, (int)pair.Key, string.Empty, DalnerioEventStatus.Failure, DalnerioEventTrigger.Automatic, 0, 0, pair.Value, 0, files.Length);
            }

            foreach (var pair in successFiles)
            {
                FireSyncEvent(MooseSyncEventType.CloudSyncDownstream, (int)pair.Key, string.Empty, DalnerioEventStatus.Failure, DalnerioEventTrigger.Automatic, 0, 0, pair.Value, 0, files.Length);
            }
        }

        /// <summary>
        /// The ten generic event types each map to one helper that sends status and trigger with no
        /// further data.
        /// </summary>
        public AnalyticsAppResult FireGenericEvent(MooseGenericEventType type, DalnerioEventStatus status, DalnerioEventTrigger trigger)
        {
            try
            {
                // The setting is read inside the try, so an exception from the settings manager is
                // also logged and returned as WrapperCaughtException.
                if (!ShareStats())
                {
                    return AnalyticsAppResult.Unknown;
                }

                switch (type)
                {
                    case MooseGenericEventType.CloudKeysGeneration:
                        return CloudKeysGeneration(status, trigger);
                    case MooseGenericEventType.Login:
                        return Login(status, trigger);
                    case MooseGenericEventType.Logout:
                        return Logout(status, trigger);
                    case MooseGenericEventType.MasterPasswordCreation:
                        return MasterPasswordCreation(status, trigger);
                    case MooseGenericEventType.MasterPasswordRecovery:
                        return MasterPasswordRecovery(status, trigger);
                    case MooseGenericEventType.Unlock:
                        return Unlock(status, trigger);
                    case MooseGenericEventType.Registration:
                        return Registration(status, trigger);
                    case MooseGenericEventType.CreateLocker:
                        return CreateLocker(status, trigger);
                    case MooseGenericEventType.ShareLockerWithExistingUser:
                        return ShareLockerWithExistingUser(status, trigger);
                    case MooseGenericEventType.ShareLockerWithNewUser:
                        return ShareLockerWithNewUser(status, trigger);
                    default:
                        return AnalyticsAppResult.Unknown;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Failed sending GenericEvent.", e);
                return AnalyticsAppResult.WrapperCaughtException;
            }
        }

        /// <summary>
        /// The three file event types send the same count, size and type data to different native
        /// calls. Note that EncryptFile and DecryptFile map to the Content helpers.
        /// </summary>
        public AnalyticsAppResult FireFileEvent(MooseFileEventType type, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, int fileCount, int fileSize, DalnerioFileType fileType)
        {
            try
            {
                if (!ShareStats())
                {
                    return AnalyticsAppResult.Unknown;
                }

                switch (type)
                {
                    case MooseFileEventType.OpenFile:
                        return OpenFile(eventStatus, eventTrigger, fileCount, fileSize, fileType);
                    case MooseFileEventType.EncryptFile:
                        return EncryptContent(eventStatus, eventTrigger, fileCount, fileSize, fileType);
                    case MooseFileEventType.DecryptFile:
                        return DecryptContent(eventStatus, eventTrigger, fileCount, fileSize, fileType);
                    default:
                        return AnalyticsAppResult.Unknown;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Failed sending FileEvent.", e);
                return AnalyticsAppResult.WrapperCaughtException;
            }
        }

        /// <summary>
        /// The item name and value strings are passed to the native call as received, with no null
        /// check in this method.
        /// </summary>
        public AnalyticsAppResult FireNotificationEvent(MooseNotificationEventType type, DalnerioNotificationCategory itemCategory, string itemName, DalnerioNotificationType itemType, string itemValue)
        {
            try
            {
                if (!ShareStats())
                {
                    return AnalyticsAppResult.Unknown;
                }

                switch (type)
                {
                    case MooseNotificationEventType.OpenNotification:
                        return OpenNotification(itemCategory, itemName, itemType, itemValue);
                    case MooseNotificationEventType.ShowNotification:
                        return ShowNotification(itemCategory, itemName, itemType, itemValue);
                    default:
                        return AnalyticsAppResult.Unknown;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Failed sending NotificationEvent.", e);
                return AnalyticsAppResult.WrapperCaughtException;
            }
        }

        public AnalyticsAppResult FireSyncEvent(MooseSyncEventType type, int byExitCode, string byType, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, int failedByType, int numberOfFilesFailed, int numberOfFilesSuccess, int successByType, int totalNumberOfFilesInBatch)
        {
            try
            {
                if (!ShareStats())
                {
                    return AnalyticsAppResult.Unknown;
                }

                // A null byType returns Unknown before any send; an empty type is sent as is.
                if (byType == null)
                {
                    return AnalyticsAppResult.Unknown;
                }

                // The same nine values go to either the upstream or the downstream native call.
                // The type only selects which one is used.
                switch (type)
                {
                    case MooseSyncEventType.CloudSyncUpstream:
                        return CloudSyncUpstream(byExitCode, byType, eventStatus, eventTrigger, failedByType, numberOfFilesFailed, numberOfFilesSuccess, successByType, totalNumberOfFilesInBatch);
                    case MooseSyncEventType.CloudSyncDownstream:
                        return CloudSyncDownstream(byExitCode, byType, eventStatus, eventTrigger, failedByType, numberOfFilesFailed, numberOfFilesSuccess, successByType, totalNumberOfFilesInBatch);
                    default:
                        return AnalyticsAppResult.Unknown;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Failed sending SyncEvent.", e);
                return AnalyticsAppResult.WrapperCaughtException;
            }
        }

        /// <summary>
        /// The form reference, item name and value are forwarded unchanged to the click or hover
        /// call.
        /// </summary>
        public AnalyticsAppResult FireUIElementEvent(MooseUIElementEventType type, string formReference, string itemName, DalnerioUserInterfaceItemType itemType, string itemValue)
        {
            try
            {
                if (!ShareStats())
                {
                    return AnalyticsAppResult.Unknown;
                }

                switch (type)
                {
                    case MooseUIElementEventType.UiElementClick:
                        return UiElementClick(formReference, itemName, itemType, itemValue);
                    case MooseUIElementEventType.UiElementHover:
                        return UiElementHover(formReference, itemName, itemType, itemValue);
                    default:
                        return AnalyticsAppResult.Unknown;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Failed UIElementEvent.", e);
                return AnalyticsAppResult.WrapperCaughtException;
            }
        }

        /// <summary>
        /// Unlike the Fire methods, this one has no private helper and calls the native reconcile
        /// send directly. It passes the four instruction counts, NO_DURATION, then status, trigger
        /// and the diff total.
        /// </summary>
        public AnalyticsAppResult CloudReconcile(int countInstructionCreate, int countInstructionDelete, int countInstructionNull, int countInstructionRename, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, int totalDiffFound)
        {
            try
            {
                if (!ShareStats())
                {
                    return AnalyticsAppResult.Unknown;
                }

                return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_cloudReconcile_reconcile(countInstructionCreate, countInstructionDelete, countInstructionNull, countInstructionRename, NO_DURATION, eventStatus, eventTrigger, totalDiffFound));
            }
            catch (Exception e)
            {
                _logger.Error("Failed sending CloudReconcileEvent.", e);
                return AnalyticsAppResult.WrapperCaughtException;
            }
        }

        /// <summary>
        /// Returns the user's current share-stats choice. Every public send method in this class
        /// checks it first.
        /// </summary>
        private bool ShareStats()
        {
            return _userSettingsManager.GetShareStats();
        }

        #endregion

        /// <summary>
        /// Each private helper below makes one native send call and parses its raw return. None of
        /// them checks share stats or catches exceptions, so they rely on the public Fire methods
        /// for both.
        /// </summary>
        private AnalyticsAppResult CloudKeysGeneration(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_authorization_cloudKeyGen(NO_DURATION, eventStatus, eventTrigger));
        }

        private AnalyticsAppResult Login(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_authorization_login(NO_DURATION, eventStatus, eventTrigger));
        }

        private AnalyticsAppResult Logout(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_authorization_logout(NO_DURATION, eventStatus, eventTrigger));
        }

        private AnalyticsAppResult MasterPasswordCreation(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_authorization_masterpassCreate(NO_DURATION, eventStatus, eventTrigger));
        }

        private AnalyticsAppResult MasterPasswordRecovery(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_authorization_masterpassRecover(NO_DURATION, eventStatus, eventTrigger));
        }

        private AnalyticsAppResult Unlock(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_authorization_masterpassUnlock(NO_DURATION, eventStatus, eventTrigger));
        }

        private AnalyticsAppResult Registration(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_authorization_register(NO_DURATION, eventStatus, eventTrigger));
        }

        /// <summary>
        /// The sync helpers place NO_DURATION between byType and eventStatus. Otherwise they keep
        /// the caller's argument order.
        /// </summary>
        private AnalyticsAppResult CloudSyncDownstream(int byExitCode, string byType, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, int failedByType, int numberOfFilesFailed, int numberOfFilesSuccess, int successByType, int totalNumberOfFilesInBatch)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_cloudSync_syncDownstream(byExitCode, byType, NO_DURATION, eventStatus, eventTrigger, failedByType, numberOfFilesFailed, numberOfFilesSuccess, successByType, totalNumberOfFilesInBatch));
        }

        private AnalyticsAppResult CloudSyncUpstream(int byExitCode, string byType, DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, int failedByType, int numberOfFilesFailed, int numberOfFilesSuccess, int successByType, int totalNumberOfFilesInBatch)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_cloudSync_syncUpstream(byExitCode, byType, NO_DURATION, eventStatus, eventTrigger, failedByType, numberOfFilesFailed, numberOfFilesSuccess, successByType, totalNumberOfFilesInBatch));
        }

        private AnalyticsAppResult DecryptContent(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, int fileCount, int fileSize, DalnerioFileType fileType)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_fileManagement_decryptContent(NO_DURATION, eventStatus, eventTrigger, fileCount, fileSize, fileType));
        }

        private AnalyticsAppResult EncryptContent(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, int fileCount, int fileSize, DalnerioFileType fileType)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_fileManagement_encryptContent(NO_DURATION, eventStatus, eventTrigger, fileCount, fileSize, fileType));
        }

        private AnalyticsAppResult OpenFile(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, int fileCount, int fileSize, DalnerioFileType fileType)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_fileManagement_openFile(NO_DURATION, eventStatus, eventTrigger, fileCount, fileSize, fileType));
        }

        private AnalyticsAppResult CreateLocker(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_lockerManagement_createLocker(NO_DURATION, eventStatus, eventTrigger));
        }

        private AnalyticsAppResult ShareLockerWithExistingUser(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_lockerManagement_shareLockerWithExistingUser(NO_DURATION, eventStatus, eventTrigger));
        }

        private AnalyticsAppResult ShareLockerWithNewUser(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_lockerManagement_shareLockerWithNewUser(NO_DURATION, eventStatus, eventTrigger));
        }

        /// <summary>
        /// The notification and UI helpers send only item data, with no duration, status or
        /// trigger.
        /// </summary>
        private AnalyticsAppResult OpenNotification(DalnerioNotificationCategory itemCategory, string itemName, DalnerioNotificationType itemType, string itemValue)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_userInterface_notifications_open(itemCategory, itemName, itemType, itemValue));
        }

        private AnalyticsAppResult ShowNotification(DalnerioNotificationCategory itemCategory, string itemName, DalnerioNotificationType itemType, string itemValue)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_userInterface_notifications_show(itemCategory, itemName, itemType, itemValue));
        }

        private AnalyticsAppResult UiElementClick(string formReference, string itemName, DalnerioUserInterfaceItemType itemType, string itemValue)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_userInterface_uiItems_click(formReference, itemName, itemType, itemValue));
        }

        private AnalyticsAppResult UiElementHover(string formReference, string itemName, DalnerioUserInterfaceItemType itemType, string itemValue)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_userInterface_uiItems_hover(formReference, itemName, itemType, itemValue));
        }
    }
}
