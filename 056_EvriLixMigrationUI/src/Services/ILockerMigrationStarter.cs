/*
 * Contract to start a V2 migration, or a V1 migration of one locker.
 */
using EvriLix.Data.Lockers;

namespace EvriLix.MigrationUI.Services
{
    public interface ILockerMigrationStarter
    {
        void StartV2Migration();
        void StartV1Migration(Locker locker, string filesDownloadDestinationPath);
    }
}
