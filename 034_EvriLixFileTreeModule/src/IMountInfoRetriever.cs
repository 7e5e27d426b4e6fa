/*
 * Contract that returns mount info, with file ids included by default, and enumerates items.
 */
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal interface IMountInfoRetriever
{
    MountInfo GetMountInfo(bool withFileIds = true);
    IEnumerable<FileSystemItem> EnumerateItems();
}
