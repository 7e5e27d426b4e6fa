/*
 * Declares refreshing an IndexFile's metadata from the file system under a mount path, and an
 * asynchronous attempt to use its thumbnail as its icon.
 */
using System.Threading.Tasks;
using EvriLix.Data.FileIndex;

namespace EvriLix.FileIndex.Metadata.Services
{
    public interface IFileMetadataFetcher
    {
        void RefreshMetadataFromFileSystem(IndexFile file, string mountPath);

        Task TrySettingThumbnailAsIcon(IndexFile file, string mountPath);
    }
}
