using System;
using System.Threading.Tasks;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;

namespace EvriLix.Core.Migration
{
    /// <summary>
    /// The app's side of a locker migration: the background process asks the user through its window
    /// and reports its progress here.
    /// </summary>
    public interface ILockerMigrationUiService
    {
        Task ShowMigrationWindow(Locker[] lockersToMigrate, LockersMigrationType lockersMigrationType);

        Task HandleMigrationStarted();

        Task HandleMigrationFinished(bool success);

        Task HandleSingleLockerMigrationStarted(Guid lockerId);

        Task HandleSingleLockerMigrationFinished(Guid lockerId);

        Task UpdateSingleLockerMigrationProgress(Guid lockerId, int progress);
    }
}
