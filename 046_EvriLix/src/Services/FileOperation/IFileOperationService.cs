/*
 * Asynchronous copy, move, delete, import and export of file structure items, each returning a
 * FileOperationResult. Copy, move, import and export go to a destination folder, while delete
 * needs none. Import and export also take a deleteSourceFiles switch; import tags the work with a
 * FileActionType, and export tags it with an analytics dimension.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Core.Analytics;
using EvriLix.Data.Models;
using EvriLix.FileSystem.Shared.Structure;

namespace EvriLix.Services.FileOperation;

public interface IFileOperationService
{
  Task<FileOperationResult> CopyFiles(
    IEnumerable<FileStructureItem> files,
    Folder destination
  );

  Task<FileOperationResult> MoveFiles(
    IEnumerable<FileStructureItem> files,
    Folder destination
  );

  Task<FileOperationResult> DeleteFiles(IEnumerable<FileStructureItem> files);

  Task<FileOperationResult> ImportFiles(
    IEnumerable<FileStructureItem> files,
    Folder destination,
    bool deleteSourceFiles,
    FileActionType actionType
  );

  Task<FileOperationResult> ExportFiles(
    IEnumerable<FileStructureItem> files,
    Folder destination,
    bool deleteSourceFiles,
    AnalyticsCustomDim customDimension
  );
}
