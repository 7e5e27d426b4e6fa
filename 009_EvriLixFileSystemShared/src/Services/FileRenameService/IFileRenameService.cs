/*
 * Renames a structure item, folder or file to a new name and reports the outcome asynchronously as
 * a FileStructureResult.
 */
using System.Threading.Tasks;
using EvriLix.FileSystem.Shared.Structure;
using File = EvriLix.FileSystem.Shared.Structure.File;

namespace EvriLix.FileSystem.Shared.Services.FileRenameService;

public interface IFileRenameService
{
    Task<FileStructureResult> Rename(FileStructureItem item, string newName);

    Task<FileStructureResult> RenameFolder(Folder folder, string newName);

    Task<FileStructureResult> RenameFile(File file, string newName);
}
