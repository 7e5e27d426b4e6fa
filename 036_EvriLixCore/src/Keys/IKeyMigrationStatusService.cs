namespace EvriLix.Core.Keys
{
    /// <summary>
    /// How far the user's keys have moved to the identity key chain, and whether that move is running:
    /// the key migration sets it, the settings updater waits while it runs.
    /// </summary>
    public interface IKeyMigrationStatusService
    {
        bool KeychainMigrated { get; }

        bool ContainerKeysMigrated { get; }

        bool OptionsMigrated { get; }

        bool IsMigrating { get; }

        void SetMigrationParams(bool keychainMigrated, bool containerKeysMigrated, bool optionsMigrated);

        void SetIsMigrating(bool isMigrating);
    }
}
