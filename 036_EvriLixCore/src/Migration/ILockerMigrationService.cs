using System.Threading.Tasks;
using EvriLix.Data.Lockers;

namespace EvriLix.Core.Migration
{
    /// <summary>
    /// Moves lockers of the older cloud formats (v1, v2) to the current one, in the background process.
    /// </summary>
    public interface ILockerMigrationService
    {
        bool IsMigrationRunning();

        Task MigrateLockers(Locker[] lockersToMigrate);
    }
}
