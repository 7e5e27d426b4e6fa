/*
 * Declares cancellable asynchronous metadata refresh for one IndexFile or a sequence of them under
 * a mount path.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Data.FileIndex;

namespace EvriLix.FileIndex.Metadata.Services
{
    public interface IFileMetadataRefresher
    {
        Task RefreshMetadata(
            IndexFile file,
            string mountPath,
            CancellationToken cancellationToken);

        Task RefreshMetadata(
            IEnumerable<IndexFile> files,
            string mountPath,
            CancellationToken cancellationToken);
    }
}
