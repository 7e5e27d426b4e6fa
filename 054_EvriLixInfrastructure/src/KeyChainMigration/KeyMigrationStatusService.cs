/*
 * Holds the three stage flags of the key migration and an in-progress flag. The stage flags are
 * written only together, through SetMigrationParams, so a caller changing one of them passes the
 * current values of the other two.
 */
using EvriLix.Core.Keys;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Infrastructure.KeyChainMigration
{
    [AppScope(Scope.PerLifetime)]
    public class KeyMigrationStatusService : IKeyMigrationStatusService
    {
        public bool KeychainMigrated { get; private set; }

        public bool ContainerKeysMigrated { get; private set; }

        public bool OptionsMigrated { get; private set; }

        public bool IsMigrating { get; private set; }

        public void SetMigrationParams(bool keychainMigrated, bool containerKeysMigrated, bool optionsMigrated)
        {
            KeychainMigrated = keychainMigrated;
            ContainerKeysMigrated = containerKeysMigrated;
            OptionsMigrated = optionsMigrated;
        }

        public void SetIsMigrating(bool isMigrating) => IsMigrating = isMigrating;
    }
}
