/*
 * Reports operations on items inside a locker by passing each call to the inherited SendAnalytics
 * helper with a content-management send function imported statically from moosedalneriocsharp. All
 * six methods send one argument sequence: -1, status, trigger, file count, size, file type, the
 * isFile flag, ownership from MooseHelper.IsOwner, the locker's IsShared flag, its id as a string,
 * its sync type and the failure-logging callback. Only the send function changes from method to
 * method.
 */
using System;
using EvriLix.Analytics.Enums;
using EvriLix.Analytics.Interfaces.MooseAnalytics.ServiceQuality.ContentManagement;
using EvriLix.Analytics.LibMoose;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Data.Lockers;
using static moosedalneriocsharp;

namespace EvriLix.Analytics.Services.MooseAnalytics.ServiceQuality.ContentManagement
{
    /// <summary>
    /// Declares no fields of its own; the calls do not depend on each other.
    /// </summary>
    public class MooseContentManagementEventsService : MooseEventsService, IMooseContentManagementEventsService
    {
        /// <summary>
        /// Passes the settings manager unchanged to MooseEventsService.
        /// </summary>
        public MooseContentManagementEventsService(IUserSettingsManager userSettingsManager)
            : base(userSettingsManager)
        {
        }

        /// <summary>
        /// Open passes fileCount and fileSize through as given; nothing here checks them for zero
        /// or negative values.
        /// </summary>
        public AnalyticsAppResult Open(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            int fileCount,
            long fileSize,
            DalnerioFileType fileType,
            bool isFile,
            Locker locker
        )
        {
            // Four values come from the locker: ownership, IsShared, LockerId and sync type. So
            // the locker must not be null when this is called.
            return SendAnalytics(
                dalnerio_send_serviceQuality_contentManagement_open,
                -1,
                eventStatus,
                eventTrigger,
                fileCount,
                fileSize,
                fileType,
                isFile,
                MooseHelper.IsOwner(locker),
                locker.IsShared,
                locker.LockerId.ToString(),
                MooseHelper.GetLockerSyncType(locker.Type),
                LogSendingAnalyticsFailure
            );
        }

        public AnalyticsAppResult Move(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            int fileCount,
            long fileSize,
            DalnerioFileType fileType,
            bool isFile,
            Locker locker
        )
        {
            // fileSize is passed to SendAnalytics as a long, so a total such as 3,000,000,000,
            // which is above int.MaxValue, is not narrowed here.
            return SendAnalytics(
                dalnerio_send_serviceQuality_contentManagement_move,
                -1,
                eventStatus,
                eventTrigger,
                fileCount,
                fileSize,
                fileType,
                isFile,
                MooseHelper.IsOwner(locker),
                locker.IsShared,
                locker.LockerId.ToString(),
                MooseHelper.GetLockerSyncType(locker.Type),
                LogSendingAnalyticsFailure
            );
        }

        public AnalyticsAppResult Rename(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            int fileCount,
            long fileSize,
            DalnerioFileType fileType,
            bool isFile,
            Locker locker
        )
        {
            // fileType and isFile go out exactly as the caller gives them; this method does not
            // check whether the renamed item is really a file.
            return SendAnalytics(
                dalnerio_send_serviceQuality_contentManagement_rename,
                -1,
                eventStatus,
                eventTrigger,
                fileCount,
                fileSize,
                fileType,
                isFile,
                MooseHelper.IsOwner(locker),
                locker.IsShared,
                locker.LockerId.ToString(),
                MooseHelper.GetLockerSyncType(locker.Type),
                LogSendingAnalyticsFailure
            );
        }

        public AnalyticsAppResult ExportDecrypted(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            int fileCount,
            long fileSize,
            DalnerioFileType fileType,
            bool isFile,
            Locker locker
        )
        {
            // Keep the argument order the same as in the other methods, since SendAnalytics
            // receives these values by position and adjacent values could be swapped unnoticed.
            return SendAnalytics(
                dalnerio_send_serviceQuality_contentManagement_exportDecrypted,
                -1,
                eventStatus,
                eventTrigger,
                fileCount,
                fileSize,
                fileType,
                isFile,
                MooseHelper.IsOwner(locker),
                locker.IsShared,
                locker.LockerId.ToString(),
                MooseHelper.GetLockerSyncType(locker.Type),
                LogSendingAnalyticsFailure
            );
        }

        public AnalyticsAppResult Add(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            int fileCount,
            long fileSize,
            DalnerioFileType fileType,
            bool isFile,
            Locker locker
        )
        {
            // Add has the same shape; for example, adding three items sends fileCount 3 and
            // whatever fileSize the caller supplies, with nothing recomputed here.
            return SendAnalytics(
                dalnerio_send_serviceQuality_contentManagement_add,
                -1,
                eventStatus,
                eventTrigger,
                fileCount,
                fileSize,
                fileType,
                isFile,
                MooseHelper.IsOwner(locker),
                locker.IsShared,
                locker.LockerId.ToString(),
                MooseHelper.GetLockerSyncType(locker.Type),
                LogSendingAnalyticsFailure
            );
        }

        public AnalyticsAppResult Delete(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            int fileCount,
            long fileSize,
            DalnerioFileType fileType,
            bool isFile,
            Locker locker
        )
        {
            // Like every method here, Delete returns SendAnalytics' result unchanged, so callers
            // see Success or whichever failure code that helper produces.
            return SendAnalytics(
                dalnerio_send_serviceQuality_contentManagement_delete,
                -1,
                eventStatus,
                eventTrigger,
                fileCount,
                fileSize,
                fileType,
                isFile,
                MooseHelper.IsOwner(locker),
                locker.IsShared,
                locker.LockerId.ToString(),
                MooseHelper.GetLockerSyncType(locker.Type),
                LogSendingAnalyticsFailure
            );
        }
    }
}
