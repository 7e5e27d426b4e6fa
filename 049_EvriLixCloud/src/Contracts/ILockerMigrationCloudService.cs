/*
 * Contract for migrating one legacy locker asynchronously, with success or failure reported
 * through a Result.
 */
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Data.Lockers;

namespace EvriLix.Cloud.Contracts
{
    public interface ILockerMigrationCloudService
    {
        Task<Result> MigrateLegacyLocker(Locker locker);
    }
}
