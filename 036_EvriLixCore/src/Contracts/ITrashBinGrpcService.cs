/*
 * Declares async batch calls that take arrays of restore requests or hard delete requests.
 */
using System.Threading.Tasks;

using EvriLix.Data.Models.Cloud;

namespace EvriLix.Core.Contracts
{
    public interface ITrashBinGrpcService
    {
        Task RestoreFiles(RestoreFilesRequest[] restoreRequests);
        Task HardDeleteFiles(HardDeleteFilesRequest[] hardDeleteRequests);
    }
}
