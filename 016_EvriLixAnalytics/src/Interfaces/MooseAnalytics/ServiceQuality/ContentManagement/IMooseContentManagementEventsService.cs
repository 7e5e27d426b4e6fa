/*
 * Contract for operations on items inside a locker: open, move, rename, decrypted export, add and
 * delete. Every method takes the same seven parameters: status, trigger, file count, total size,
 * file type, whether the item is a file, and the locker. The shown implementation reads the
 * locker's ownership, sharing flag, id and sync type, so the locker must not be null.
 */
using EvriLix.Analytics.Enums;
using EvriLix.Data.Lockers;

namespace EvriLix.Analytics.Interfaces.MooseAnalytics.ServiceQuality.ContentManagement
{
    public interface IMooseContentManagementEventsService
    {
        /// <summary>
        /// fileSize is a long while fileCount is an int, so a size above int.MaxValue, such as
        /// 3,000,000,000, still fits.
        /// </summary>
        AnalyticsAppResult Open(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            int fileCount,
            long fileSize,
            DalnerioFileType fileType,
            bool isFile,
            Locker locker
        );

        AnalyticsAppResult Move(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            int fileCount,
            long fileSize,
            DalnerioFileType fileType,
            bool isFile,
            Locker locker
        );

        AnalyticsAppResult Rename(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            int fileCount,
            long fileSize,
            DalnerioFileType fileType,
            bool isFile,
            Locker locker
        );

        AnalyticsAppResult ExportDecrypted(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            int fileCount,
            long fileSize,
            DalnerioFileType fileType,
            bool isFile,
            Locker locker
        );

        AnalyticsAppResult Add(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            int fileCount,
            long fileSize,
            DalnerioFileType fileType,
            bool isFile,
            Locker locker
        );

        AnalyticsAppResult Delete(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger,
            int fileCount,
            long fileSize,
            DalnerioFileType fileType,
            bool isFile,
            Locker locker
        );
    }
}
