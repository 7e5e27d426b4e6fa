/*
 * Contract for downloading one locker asynchronously, with success or failure reported through a
 * Result.
 */
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Data.Lockers;

namespace EvriLix.Cloud.Contracts
{
    public interface ILockerDownloadCloudService
    {
        Task<Result> DownloadLocker(Locker locker);
    }
}
