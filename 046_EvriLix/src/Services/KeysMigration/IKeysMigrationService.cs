/*
 * Contract for showing a failure message for keys migration.
 */
using System.Threading.Tasks;

namespace EvriLix.Services.KeysMigration
{
    public interface IKeysMigrationService
    {
        Task ShowFailureMessage();
    }
}
