using System;
using System.Threading.Tasks;

namespace EvriLix.Core.Migration
{
    /// <summary>
    /// The app's side of a locker migration: the background process reports its progress here.
    /// </summary>
    public interface ILockerMigrationUiService
    {
        Task HandleMigrationStarted();

        Task HandleMigrationFinished(bool success);

        Task HandleSingleLockerMigrationStarted(Guid lockerId);

        Task HandleSingleLockerMigrationFinished(Guid lockerId);

        Task UpdateSingleLockerMigrationProgress(Guid lockerId, int progress);
    }
}
