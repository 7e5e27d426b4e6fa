/*
 * Declares async events for file actions inside a locker, grouped into file context menu actions
 * and actions from empty space or buttons. Each action has attempt and success variants and some
 * add failure variants; most of the events pass the Locker together with one of the Analytics
 * types.
 */
using System.Threading.Tasks;

using EvriLix.Core.Analytics;
using EvriLix.Data.Lockers;

namespace EvriLix.Core.Topics.Common.FileEvents
{
    public interface ICommonFileEventsService
    {
        #region File contextual menu

        #region Delete File

        /// <summary>
        /// Delete, move, copy and add events take an AnalyticsFileSystem, while open and rename
        /// events take an AnalyticsFileStructureItem.
        /// </summary>
        Task DeleteFileAttempt(Locker locker, AnalyticsFileSystem analyticsFileSystem);
        Task DeleteFileSuccess(Locker locker, AnalyticsFileSystem analyticsFileSystem);

        #endregion

        #region Open file

        Task OpenFileSuccess(Locker locker, AnalyticsFileStructureItem fileStructureItem);
        Task OpenFileAttempt(Locker locker, AnalyticsFileStructureItem fileStructureItem);
        /// <summary>
        /// Open and rename split failures into App and User variants, whereas create folder has
        /// only an App failure.
        /// </summary>
        Task OpenFileAppFailure(Locker locker, AnalyticsFileStructureItem fileStructureItem);
        Task OpenFileUserFailure(Locker locker, AnalyticsFileStructureItem fileStructureItem);

        #endregion

        #region Export to

        /// <summary>
        /// Export attempts take the Locker, the file system object and an AnalyticsCustomDim; the
        /// plain success events take only the custom dimension, and the Files success events take
        /// the Locker and file system object without it.
        /// </summary>
        Task ExportDecryptedOriginalAttempt(Locker locker, AnalyticsFileSystem analyticsFileSystem, AnalyticsCustomDim customDimension);
        Task ExportDecryptedCopyAttempt(Locker locker, AnalyticsFileSystem analyticsFileSystem, AnalyticsCustomDim customDimension);

        Task ExportDecryptedOriginalSuccess(AnalyticsCustomDim customDimension);
        Task ExportDecryptedCopySuccess(AnalyticsCustomDim customDimension);

        Task ExportDecryptedOriginalSuccessFiles(Locker locker, AnalyticsFileSystem analyticsFileSystem);
        Task ExportDecryptedCopySuccessFiles(Locker locker, AnalyticsFileSystem analyticsFileSystem);

        #endregion

        #endregion

        #region Contextual menu on empty space or Button click

        #region Add File/Import Folder

        /// <summary>
        /// Add file events also take a FileActionType, and they are the only pair here that does.
        /// </summary>
        Task AddFileAttempt(Locker locker, AnalyticsFileSystem analyticsFileSystem, FileActionType fileActionType);
        Task AddFileSuccess(Locker locker, AnalyticsFileSystem analyticsFileSystem, FileActionType fileActionType);

        #endregion

        #region Create folder

        /// <summary>
        /// Create folder events take only the Locker, with no file system argument.
        /// </summary>
        Task CreateFolderSuccess(Locker locker);
        Task CreateFolderAppFailure(Locker locker);
        Task CreateFolderAttempt(Locker locker);

        #endregion

        #region Move file

        Task MoveFileSuccess(Locker locker, AnalyticsFileSystem analyticsFileSystem);
        Task MoveFileAttempt(Locker locker, AnalyticsFileSystem analyticsFileSystem);

        #endregion

        #region File Menu ButtonClicks

        /// <summary>
        /// Button click events carry no arguments, so they record only that the click happened.
        /// </summary>
        Task AddFileButtonClick();
        Task ImportFolderButtonClick();
        Task CopyFileButtonClick();
        Task MoveFileButtonClick();

        #endregion

        #region Copy File

        Task CopyFileSuccess(Locker locker, AnalyticsFileSystem analyticsFileSystem);
        Task CopyFileAttempt(Locker locker, AnalyticsFileSystem analyticsFileSystem);

        #endregion

        #region Rename File

        Task RenameFileSuccess(Locker locker, AnalyticsFileStructureItem fileStructureItem);
        Task RenameFileAppFailure(Locker locker, AnalyticsFileStructureItem fileStructureItem);
        Task RenameFileAttempt(Locker locker, AnalyticsFileStructureItem fileStructureItem);
        Task RenameFileUserFailure(Locker locker, AnalyticsFileStructureItem fileStructureItem);

        #endregion

        #endregion
    }
}
