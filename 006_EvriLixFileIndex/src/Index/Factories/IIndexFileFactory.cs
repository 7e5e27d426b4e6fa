/*
 * Declares creation of an IndexFile from a long-path file-system entry plus its mount path, or
 * from a path alone.
 */
using ZetaLongPaths;
using EvriLix.Data.FileIndex;

namespace EvriLix.FileIndex.Index.Factories
{
    public interface IIndexFileFactory
    {
        IndexFile CreateFromFileSystemInfo(IZlpFileSystemInfo fileSystemInfo, string mountPath);

        IndexFile CreateFromPath(string path);
    }
}
