/*
 * Contract for showing the migration intro for a given migration type.
 */
using System.Threading.Tasks;
using EvriLix.Data.Enums;

namespace EvriLix.MigrationUI.ViewModels
{
    public interface IMigrationIntroViewModel
    {
        Task Show(LockersMigrationType migrationType);
    }
}
