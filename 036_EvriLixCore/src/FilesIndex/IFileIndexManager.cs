/*
 * Declares async index queries per locker Guid: contents under a relative path with depth and
 * filter, one item by path, a long size, and path subscribe or unsubscribe.
 */
using System;
using System.Threading.Tasks;

using EvriLix.Data.FileIndex;

namespace EvriLix.Core.FilesIndex
{
    public interface IFileIndexManager
    {
        Task<IndexFile[]> GetLockerContents(Guid lockerId, string relativePath, int recursionDepth, string filter);
        Task<IndexFile> FindItemByPath(Guid lockerId, string relativePath);
        Task<long> GetLockerSize(Guid lockerId);
        Task Subscribe(Guid lockerId, string path);
        Task Unsubscribe(Guid lockerId, string path);
    }
}
