/*
 * Declares twenty-five Task operations for file actions. Most take the Locker plus an
 * AnalyticsFileSystem or AnalyticsFileStructureItem describing the affected files. Many actions
 * come as attempt, success and failure counterparts.
 */
using System.Threading.Tasks;
using EvriLix.Core.Analytics;
using EvriLix.Data.Lockers;

namespace EvriLix.Core.Wrappers
{
    public interface IFileEventsWrapper
    {
        /// <summary>
        /// The delete, move and copy operations take an AnalyticsFileSystem, which covers a set of
        /// files.
        /// </summary>
        Task SendDeleteFileAttemptToAnalytics(Locker locker, AnalyticsFileSystem analyticsFileSystem);
        Task SendDeleteFileSuccessToAnalytics(Locker locker, AnalyticsFileSystem analyticsFileSystem);
        /// <summary>
        /// The open and rename operations take a single AnalyticsFileStructureItem instead.
        /// </summary>
        Task SendOpenFileSuccessToAnalytics(Locker locker, AnalyticsFileStructureItem fileStructureItem);
        Task SendOpenFileAttemptToAnalytics(Locker locker, AnalyticsFileStructureItem fileStructureItem);
        Task SendOpenFileAppFailureToAnalytics(Locker locker, AnalyticsFileStructureItem fileStructureItem);
        /// <summary>
        /// Only the export attempt and export success take an AnalyticsCustomDim. The success
        /// variant takes an isCloudLocker flag instead of a Locker.
        /// </summary>
        Task SendExportDecryptedAttemptToAnalytics(Locker locker, AnalyticsFileSystem analyticsFileSystem, bool deleteSourceFiles, AnalyticsCustomDim customDimension);
        Task SendExportDecryptedSuccessToAnalytics(bool isCloudLocker, bool deleteSourceFiles, AnalyticsCustomDim customDimension);
        /// <summary>
        /// This export variant takes the Locker and file system but no custom dimension.
        /// </summary>
        Task SendExportDecryptedSuccessFilesToAnalytics(Locker locker, AnalyticsFileSystem analyticsFileSystem, bool deleteSourceFiles);
        /// <summary>
        /// The add-file pair also takes a FileActionType that distinguishes how files were added.
        /// </summary>
        Task SendAddFileAttemptToAnalytics(Locker locker, AnalyticsFileSystem analyticsFileSystem, FileActionType fileActionType);
        Task SendAddFileSuccessToAnalytics(Locker locker, AnalyticsFileSystem analyticsFileSystem, FileActionType fileActionType);
        /// <summary>
        /// The folder operations take only the Locker, with no file description.
        /// </summary>
        Task SendCreateFolderSuccessToAnalytics(Locker locker);
        Task SendCreateFolderAppFailureToAnalytics(Locker locker);
        Task SendCreateFolderAttemptToAnalytics(Locker locker);
        /// <summary>
        /// The four button-click operations take only a cloud flag, with no Locker or files.
        /// </summary>
        Task SendAddFileButtonClickToAnalytics(bool isCloudLocker);
        Task SendImportFoldersButtonClickToAnalytics(bool isCloudLocker);
        Task SendCopyFileButtonClickToAnalytics(bool isCloudLocker);
        Task SendMoveFileButtonClickToAnalytics(bool isCloudLocker);
        Task SendMoveFileAttemptToAnalytics(Locker locker, AnalyticsFileSystem analyticsFileSystem);
        Task SendMoveFileSuccessToAnalytics(Locker locker, AnalyticsFileSystem analyticsFileSystem);
        Task SendCopyFileAttemptToAnalytics(Locker locker, AnalyticsFileSystem analyticsFileSystem);
        Task SendCopyFileSuccessToAnalytics(Locker locker, AnalyticsFileSystem analyticsFileSystem);
        /// <summary>
        /// The rename operations come in four outcome variants: attempt, app failure, success and
        /// user failure.
        /// </summary>
        Task SendRenameFileAttemptToAnalytics(Locker locker, AnalyticsFileStructureItem fileStructureItem);
        Task SendRenameFileAppFailureToAnalytics(Locker locker, AnalyticsFileStructureItem fileStructureItem);
        Task SendRenameFileSuccessToAnalytics(Locker locker, AnalyticsFileStructureItem fileStructureItem);
        Task SendRenameFileUserFailureToAnalytics(Locker locker, AnalyticsFileStructureItem fileStructureItem);
    }
}
