using System.IO;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using Windows.Win32;
using Windows.Win32.UI.Shell;

namespace EvriLix.SyncEngine.Core.Services;

internal sealed partial class FileOperationService
{
    /// <summary>
    /// Deletes a directory's tree bottom-up. A file that TryPreserveFile reverts or skips is kept, and so is every
    /// directory above it: such a directory is reverted from a placeholder to a plain folder, so what is kept stays on
    /// disk, unsynced. A directory that keeps nothing is deleted, and the shell is told when notifyShell is set.
    /// Returns whether the directory was deleted.
    /// </summary>
    private bool DeleteDirectoryRecursive(string path, bool notifyShell)
    {
        var kept = false;
        foreach (var entry in Directory.EnumerateFileSystemEntries(path))
        {
            using (PInvoke.FindFirstFile(entry, out var data))
            {
                if ((data.dwFileAttributes & (uint)System.IO.FileAttributes.Directory) != 0)
                {
                    kept |= !DeleteDirectoryRecursive(entry, notifyShell);
                    continue;
                }

                // The find data holds the reparse tag in dwReserved0 only for a reparse point.
                var reparseTag = (data.dwFileAttributes & (uint)System.IO.FileAttributes.ReparsePoint) != 0 ? data.dwReserved0 : 0;
                var state = PInvoke.CfGetPlaceholderStateFromAttributeTag(data.dwFileAttributes, reparseTag);
                if (TryPreserveFile(state, entry) != PreserveResult.NotPreserved)
                {
                    kept = true;
                    continue;
                }
            }

            DeleteSingleFile(entry);
        }

        if (kept)
        {
            logger.LogDebug("Keeping `{Path}`: it holds files that are not in sync", path);
            RevertDirectoryPlaceholder(path);
            return false;
        }

        StripReadOnlyIfNeeded(path);
        Directory.Delete(path);
        if (notifyShell)
        {
            ShellChangeNotify.NotifyChange(SHCNE_ID.SHCNE_RMDIR, path);
        }

        return true;
    }
}
