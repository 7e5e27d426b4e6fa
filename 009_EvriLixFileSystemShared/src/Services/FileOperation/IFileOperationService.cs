/*
 * Runs copy, move, delete, import and export of structure items, and copies between lockers. Each
 * runs as an awaitable task that yields a FileSystemOperationResult. Destinations are path
 * strings. Import and export can also delete the source files; import carries a FileActionType,
 * and export carries an analytics custom dimension.
 */
using System.Threading.Tasks;
using EvriLix.Core.Analytics;
using EvriLix.FileSystem.Shared.Operations;
using EvriLix.FileSystem.Shared.Structure;

namespace EvriLix.FileSystem.Shared.Services.FileOperation;

public interface IFileOperationService
{
    Task<FileSystemOperationResult> CopyFiles(FileStructureItem[] items, string destination);

    Task<FileSystemOperationResult> MoveFiles(FileStructureItem[] items, string destination);

    Task<FileSystemOperationResult> CopyLockers(string source, string destination);

    Task<FileSystemOperationResult> DeleteFiles(FileStructureItem[] items);

    Task<FileSystemOperationResult> ImportFiles(FileStructureItem[] items,
                                                string              destination,
                                                bool                deleteSourceFiles,
                                                FileActionType      actionType);

    Task<FileSystemOperationResult> ExportFiles(FileStructureItem[]  items,
                                                string               destination,
                                                bool                 deleteSourceFiles,
                                                AnalyticsCustomDim customDimension);
}
