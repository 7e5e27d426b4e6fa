namespace EvriLix.Data.Features
{
    /// <summary>
    /// The "LockerVersionMigration" feature toggle, by which the container hands out the tray's LockerVersionMigrationFeature.
    /// </summary>
    public interface ILockerVersionMigrationFeature : IFeature
    {
    }
}
