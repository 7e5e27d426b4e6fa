using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.FileIndex.Abstract.Internal
{
    /// <summary>
    /// Fills the given index manager while scanning. The cancellation token can stop a long scan
    /// part-way.
    /// </summary>
    public interface ILocalLockerContentScanner
    {
        /**
         * Scan the locker's mount directory and add information about the found items to the index.
         */
        Task ScanAsync(
            string rootPath,
            ILocalLockerIndexManager indexManager,
            CancellationToken cancellationToken);
    }
}
