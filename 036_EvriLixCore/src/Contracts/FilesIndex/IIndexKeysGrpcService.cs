using System.Threading.Tasks;
using EvriLix.Data.Models;

namespace EvriLix.Core.Contracts.FilesIndex
{
    /// <summary>
    /// The tray's service that hands out the key pair of the file index, creating and storing one on
    /// first use; null when it can be neither read nor created.
    /// </summary>
    public interface IIndexKeysGrpcService
    {
        Task<IndexKeyPair> GetIndexKeyPair();
    }
}
