/*
 * Extends the locker index manager to take local file system listings, either whole or for one
 * relative directory.
 */
using System.Threading.Tasks;
using EvriLix.Data.FileIndex;

namespace EvriLix.FileIndex.Abstract
{
    public interface ILocalLockerIndexManager : ILockerIndexManager
    {
        Task ProcessLocalFileSystemContents(IndexFile[] files);
        Task ProcessLocalFileSystemDirectoryContent(IndexFile[] files, string relativePath);
    }
}
