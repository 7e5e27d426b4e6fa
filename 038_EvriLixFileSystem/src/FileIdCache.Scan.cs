using System.ComponentModel;
using EvriLix.Shared;
using EvriLix.Shared.Data;

namespace EvriLix.FileSystem;

internal partial class FileIdCache
{
    // Adds the directory's subdirectories to the map as live children of it and queues them for
    // their own scan; files are not container nodes. Returns whether the directory was read: one
    // that can't be read gets its pending mark from MarkUnreadableDirectory instead.
    private bool ScanDirectory(SafeHandleReference driveHandleReference, FileId directoryFileId, Stack<FileId> dirsToScan)
    {
        var children = new List<FileId>();
        try
        {
            foreach (var entry in new SlimFileSystemEnumerable(driveHandleReference, directoryFileId))
            {
                if (entry.Attributes.HasFlag(FileAttributesEx.Directory))
                {
                    children.Add((FileId)entry.FileId);
                }
            }
        }
        catch (Win32Exception ex)
        {
            MarkUnreadableDirectory(directoryFileId, ex.NativeErrorCode);
            return false;
        }

        foreach (var child in children)
        {
            _map.AddLive(child, directoryFileId);
            dirsToScan.Push(child);
        }
        return true;
    }
}
