/*
 * Lists or searches a locker's contents by locker id and mount path, using a relative path or a
 * filter, and wraps the collection or single item in a Result. It also applies incoming index
 * changes, full resets with a file array, and file status updates for a locker path.
 */
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Data.FileIndex;
using EvriLix.FileExplorer.ViewModels;
using EvriLix.Services.LockerContents.Abstract;

namespace EvriLix.Services.LockerContents;

public interface ILockerContentsService
{
  Task<Result<LockerContentsCollection>> ObserveLockerPath(System.Guid lockerId, string mountPath, string relativePath);

  Task<Result<LockerContentsCollection>> SearchLockerPath(
    System.Guid lockerId,
    string mountPath,
    string filter
  );

  Task<Result<FileExplorerItem>> GetExplorerItemByPath(System.Guid lockerId, string mountPath, string relativePath);

  Task ProcessContentChanges(System.Guid lockerId, string path, FileIndexChanges changedFiles);

  Task ProcessContentReset(System.Guid lockerId, string path, IndexFile[] files);

  Task ProcessFileStatusUpdate(System.Guid lockerId, string path, FileStatusChange[] changes);
}
