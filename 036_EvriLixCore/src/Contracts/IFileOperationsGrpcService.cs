/*
 * Batch file operations over arrays of FileOperationItemModel, each returning a
 * FileOperationResult.
 */
using System.Threading.Tasks;
using EvriLix.Core.Analytics;
using EvriLix.Data.Models;

namespace EvriLix.Core.Contracts
{
    public interface IFileOperationsGrpcService
    {
        Task<FileOperationResult> CopyFiles(FileOperationItemModel[] items, string destination);
        Task<FileOperationResult> MoveFiles(FileOperationItemModel[] items, string destination);
        Task<FileOperationResult> DeleteFiles(FileOperationItemModel[] items);
        /// <summary>
        /// Import and export each take a boolean about deleting the source items; ImportFiles also
        /// takes a FileActionType and ExportFiles an AnalyticsCustomDim.
        /// </summary>
        Task<FileOperationResult> ImportFiles(FileOperationItemModel[] items, string destination, bool deleteImportedFiles, FileActionType actionType);
        Task<FileOperationResult> ExportFiles(FileOperationItemModel[] items, string destination, bool deleteSourceFiles, AnalyticsCustomDim customDimension);
    }
}
