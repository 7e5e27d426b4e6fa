/*
 * Reads and applies deny rights on files and directories, addressed by FileId or LocalPath;
 * ApplyDeny returns a bool and ReadDeniedRights may return null.
 */
using System.Security.AccessControl;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IViewOnlyAcl
{
    FileSystemRights? ReadDeniedRights(LocalPath path, bool isDirectory);
    FileSystemRights DenyRights(bool isDirectory);

    bool ApplyDeny(FileId fileId, bool isDirectory, bool denied);

    bool ApplyDeny(LocalPath path, bool isDirectory, bool denied);
}
