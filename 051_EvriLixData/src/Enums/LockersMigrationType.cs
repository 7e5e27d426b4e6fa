namespace EvriLix.Data.Enums
{
    /// <summary>
    /// Which older formats the lockers waiting for migration are in.
    /// </summary>
    public enum LockersMigrationType
    {
        V1Locked,
        V2Locked,
        AllLocked,
    }
}
