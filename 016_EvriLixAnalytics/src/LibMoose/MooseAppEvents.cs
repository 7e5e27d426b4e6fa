/*
 * Forwards application analytics events to the moosedalneriocsharp send functions and converts
 * each native return value into an AnalyticsAppResult through
 * ResultHelper.ParseAnalyticsAppResult. Each public method first reads the global ShareStats
 * setting and returns Unknown without sending when it is off. It then switches on the event kind
 * to a private helper that makes a single native call; CloudReconcile makes its native call
 * directly. Every public method wraps its whole body in a try/catch that logs under the Analytics
 * scope and returns WrapperCaughtException, so failures in the setting lookup, the native call or
 * the result parsing do not reach callers. The class keeps no mutable state; its only shared
 * members are the NoDuration constant and the logger.
 */
using System;
using EvriLix.Analytics.Enums;
using EvriLix.Analytics.Interfaces;
using EvriLix.Core.Analytics.Moose.Enums;
using EvriLix.Core.Settings;
using EvriLix.Logging;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Analytics.LibMoose
{
    /// <summary>
    /// Static, so callers invoke the methods directly. It matches IMooseAppEvents name for name and
    /// parameter for parameter, but being static it does not implement that interface.
    /// </summary>
    public static class MooseAppEvents
    {
        /// <summary>
        /// Passed to every serviceQuality send, while the notification and UI-item sends take no
        /// such argument. Its position varies: it comes first for the authorization, locker and
        /// file sends, after byType for the sync sends, and after countInstructionRename for the
        /// reconcile send.
        /// </summary>
        private const int NoDuration = -1;
        
        /// <summary>
        /// Obtained once when the class is initialized and shared by every method. It is used only
        /// in the catch blocks to record failures.
        /// </summary>
        private static readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        /// <summary>
        /// Handles the ten event kinds whose sends need only a status and a trigger. It returns
        /// Unknown both when sharing is off and when the kind has no case, so a caller cannot tell
        /// the two apart from the result.
        /// </summary>
        public static AnalyticsAppResult FireGenericEvent(MooseGenericEventType type,
            DalnerioEventStatus status,
            DalnerioEventTrigger trigger)
        {
            try
            {
                // The setting is read anew on every call. When it is false, nothing is sent and
                // the result is Unknown, the same value an unmatched event kind yields.
                if (!ShareStats())
                {
                    return AnalyticsAppResult.Unknown;
                }
                
                // Each case maps one enum member to its helper. A new MooseGenericEventType member
                // needs a case here, or it falls to default and returns Unknown without sending.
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
                // The exception is logged and swallowed, so a failure while sending never
                // propagates to the caller. The WrapperCaughtException result is how the caller
                // learns that it happened.
                _logger.Error("Failed sending GenericEvent.", exception: e, MelranexLoggerScope.Analytics);
                return AnalyticsAppResult.WrapperCaughtException;
            }
        }

        /// <summary>
        /// Forwards count, size and file type unchanged. No range check is made here, so zero or
        /// negative counts and sizes reach the native send as given.
        /// </summary>
        public static AnalyticsAppResult FireFileEvent(MooseFileEventType type,
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            int fileCount,
            int fileSize,
            DalnerioFileType fileType)
        {
            try
            {
                if (!ShareStats())
                {
                    return AnalyticsAppResult.Unknown;
                }
                
                // Each case passes the same five values to its helper; only the native function
                // that is called differs.
                switch (type)
                {
                    case MooseFileEventType.OpenFile:
                        return OpenFile(eventStatus, eventTrigger, fileCount, fileSize, fileType);
                    case MooseFileEventType.EncryptContent:
                        return EncryptContent(eventStatus, eventTrigger, fileCount, fileSize, fileType);
                    case MooseFileEventType.DecryptContent:
                        return DecryptContent(eventStatus, eventTrigger, fileCount, fileSize, fileType);
                    default:
                        return AnalyticsAppResult.Unknown;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Failed sending FileEvent.", exception: e, MelranexLoggerScope.Analytics);
                return AnalyticsAppResult.WrapperCaughtException;
            }
        }
        /// <summary>
        /// Notification events carry no status, trigger or NoDuration value. The itemName and
        /// itemValue strings are passed through without a null check.
        /// </summary>
        public static AnalyticsAppResult FireNotificationEvent(MooseNotificationEventType type,
            DalnerioNotificationCategory itemCategory,
            string itemName,
            DalnerioNotificationType itemType,
            string itemValue)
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
                _logger.Error("Failed sending NotificationEvent.", exception: e, MelranexLoggerScope.Analytics);
                return AnalyticsAppResult.WrapperCaughtException;
            }
        }

        /// <summary>
        /// For example, FireSyncEvent(CloudSyncUpstream, 0, "  ", ...) with sharing on stops at the
        /// byType check, returns Unknown and sends nothing. The same call with a non-blank byType
        /// reaches CloudSyncUpstream.
        /// </summary>
        public static AnalyticsAppResult FireSyncEvent(MooseSyncEventType type,
            int byExitCode,
            string byType,
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            int failedByType,
            int numberOfFilesFailed,
            int numberOfFilesSuccess,
            int successByType,
            int totalNumberOfFilesInBatch)
        {
            try
            {
                if (!ShareStats())
                {
                    return AnalyticsAppResult.Unknown;
                }
                
                // Only sync events validate a string. This check runs after the ShareStats gate
                // and before the switch, and a null, empty or whitespace-only byType ends the call
                // with Unknown, so the native send never receives it.
                if (string.IsNullOrWhiteSpace(byType))
                {
                    return AnalyticsAppResult.Unknown;
                }
                
                // Both directions take the identical nine arguments; only the native function
                // differs.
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
                // As in the other entry points, failures anywhere from the byType check through
                // the native send end here.
                _logger.Error("Failed sending SyncEvent.", exception: e, MelranexLoggerScope.Analytics);
                return AnalyticsAppResult.WrapperCaughtException;
            }
        }

        /// <summary>
        /// Passes formReference, itemName and itemValue through without validation, unlike byType
        /// in FireSyncEvent.
        /// </summary>
        public static AnalyticsAppResult FireUIElementEvent(MooseUIElementEventType type,
            string formReference,
            string itemName,
            DalnerioUserInterfaceItemType itemType,
            string itemValue)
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
                _logger.Error("Failed UIElementEvent.", exception: e, MelranexLoggerScope.Analytics);
                return AnalyticsAppResult.WrapperCaughtException;
            }
        }

        /// <summary>
        /// Has no event-kind selector and no private helper. The single reconcile send is made
        /// inline after the ShareStats check.
        /// </summary>
        public static AnalyticsAppResult CloudReconcile(int countInstructionCreate,
            int countInstructionDelete,
            int countInstructionNull,
            int countInstructionRename,
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            int totalDiffFound)
        {
            try
            {
                if (!ShareStats())
                {
                    return AnalyticsAppResult.Unknown;
                }
                
                // NoDuration is inserted between countInstructionRename and eventStatus. The
                // arguments are positional ints, so any reordering must follow the native
                // signature, or the counts land in the wrong fields without a compile error.
                return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_cloudReconcile_reconcile(countInstructionCreate, countInstructionDelete, countInstructionNull, countInstructionRename, NoDuration, eventStatus, eventTrigger, totalDiffFound));
            }
            catch (Exception e)
            {
                _logger.Error("Failed sending CloudReconcileEvent.", exception: e, MelranexLoggerScope.Analytics);
                return AnalyticsAppResult.WrapperCaughtException;
            }
        }

        /// <summary>
        /// Wraps the global setting so every public method applies the same gate. If reading
        /// GlobalSettings throws, the caller's catch block logs the exception and returns
        /// WrapperCaughtException.
        /// </summary>
        private static bool ShareStats()
        {
            return SettingsManager.GlobalSettings.ShareStats;
        }
        /// <summary>
        /// Like the other six authorization helpers and the three locker helpers, this passes
        /// NoDuration first, then status and trigger. It returns whatever ParseAnalyticsAppResult
        /// makes of the native result.
        /// </summary>
        private static AnalyticsAppResult CloudKeysGeneration(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_authorization_cloudKeyGen(NoDuration, eventStatus, eventTrigger));
        }

        private static AnalyticsAppResult Login(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_authorization_login(NoDuration, eventStatus, eventTrigger));
        }

        private static AnalyticsAppResult Logout(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_authorization_logout(NoDuration, eventStatus, eventTrigger));
        }

        private static AnalyticsAppResult MasterPasswordCreation(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_authorization_masterpassCreate(NoDuration, eventStatus, eventTrigger));
        }

        private static AnalyticsAppResult MasterPasswordRecovery(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_authorization_masterpassRecover(NoDuration, eventStatus, eventTrigger));
        }

        /// <summary>
        /// Unlock maps to the masterpassUnlock send.
        /// </summary>
        private static AnalyticsAppResult Unlock(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_authorization_masterpassUnlock(NoDuration, eventStatus, eventTrigger));
        }

        private static AnalyticsAppResult Registration(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_authorization_register(NoDuration, eventStatus, eventTrigger));
        }

        /// <summary>
        /// Called only from FireSyncEvent after byType has passed the blank check, so byType here
        /// is never null or whitespace.
        /// </summary>
        private static AnalyticsAppResult CloudSyncDownstream(int byExitCode,
            string byType,
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            int failedByType,
            int numberOfFilesFailed,
            int numberOfFilesSuccess,
            int successByType,
            int totalNumberOfFilesInBatch)
        {
            // NoDuration goes third, after byType, and the remaining counters follow in the order
            // received.
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_cloudSync_syncDownstream(byExitCode, byType, NoDuration, eventStatus, eventTrigger, failedByType, numberOfFilesFailed, numberOfFilesSuccess, successByType, totalNumberOfFilesInBatch));
        }

        /// <summary>
        /// Mirrors CloudSyncDownstream argument for argument but sends to the upstream function.
        /// </summary>
        private static AnalyticsAppResult CloudSyncUpstream(int byExitCode,
            string byType,
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            int failedByType,
            int numberOfFilesFailed,
            int numberOfFilesSuccess,
            int successByType,
            int totalNumberOfFilesInBatch)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_cloudSync_syncUpstream(byExitCode, byType, NoDuration, eventStatus, eventTrigger, failedByType, numberOfFilesFailed, numberOfFilesSuccess, successByType, totalNumberOfFilesInBatch));
        }

        /// <summary>
        /// The three file helpers pass NoDuration first, then status, trigger, count, size and file
        /// type. They differ only in which native send they call.
        /// </summary>
        private static AnalyticsAppResult DecryptContent(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, int fileCount, int fileSize, DalnerioFileType fileType)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_fileManagement_decryptContent(NoDuration, eventStatus, eventTrigger, fileCount, fileSize, fileType));
        }

        private static AnalyticsAppResult EncryptContent(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, int fileCount, int fileSize, DalnerioFileType fileType)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_fileManagement_encryptContent(NoDuration, eventStatus, eventTrigger, fileCount, fileSize, fileType));
        }

        private static AnalyticsAppResult OpenFile(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger, int fileCount, int fileSize, DalnerioFileType fileType)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_fileManagement_openFile(NoDuration, eventStatus, eventTrigger, fileCount, fileSize, fileType));
        }

        /// <summary>
        /// Locker helpers are reached through FireGenericEvent, so they share its ShareStats gate
        /// and exception handling.
        /// </summary>
        private static AnalyticsAppResult CreateLocker(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_lockerManagement_createLocker(NoDuration, eventStatus, eventTrigger));
        }

        private static AnalyticsAppResult ShareLockerWithExistingUser(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_lockerManagement_shareLockerWithExistingUser(NoDuration, eventStatus, eventTrigger));
        }

        private static AnalyticsAppResult ShareLockerWithNewUser(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_serviceQuality_lockerManagement_shareLockerWithNewUser(NoDuration, eventStatus, eventTrigger));
        }

        /// <summary>
        /// Notification and UI-item helpers forward four values straight to the userInterface
        /// sends, with no NoDuration argument.
        /// </summary>
        private static AnalyticsAppResult OpenNotification(DalnerioNotificationCategory itemCategory, string itemName, DalnerioNotificationType itemType, string itemValue)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_userInterface_notifications_open(itemCategory, itemName, itemType, itemValue));
        }

        private static AnalyticsAppResult ShowNotification(DalnerioNotificationCategory itemCategory, string itemName, DalnerioNotificationType itemType, string itemValue)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_userInterface_notifications_show(itemCategory, itemName, itemType, itemValue));
        }

        /// <summary>
        /// Click and hover take identical arguments; only the native send differs.
        /// </summary>
        private static AnalyticsAppResult UiElementClick(string formReference, string itemName, DalnerioUserInterfaceItemType itemType, string itemValue)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_userInterface_uiItems_click(formReference, itemName, itemType, itemValue));
        }

        private static AnalyticsAppResult UiElementHover(string formReference, string itemName, DalnerioUserInterfaceItemType itemType, string itemValue)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_userInterface_uiItems_hover(formReference, itemName, itemType, itemValue));
        }
    }
}
