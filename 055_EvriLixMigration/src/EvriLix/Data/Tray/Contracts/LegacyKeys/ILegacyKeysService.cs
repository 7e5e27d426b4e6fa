/*
 * Contract for checking whether legacy keys are migrated and reading the cached result.
 */
using System.Threading.Tasks;

namespace EvriLix.Data.Tray.Contracts.LegacyKeys;

public interface ILegacyKeysService
{
    Task CheckIfLegacyKeysAreMigrated(string version);

    bool AreLegacyKeysMigrated { get; }
}
