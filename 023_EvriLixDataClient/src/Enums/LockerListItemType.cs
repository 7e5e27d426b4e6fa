namespace EvriLix.Data.Client.Enums
{
    /// <summary>
    /// Kind of entry shown in the locker list.
    /// </summary>
    public enum LockerListItemType
    {
        LocalLockerItem,
        CloudLockerItem,
        InaccessibleLockerItem,
        OutdatedLockerItem,
        // A locker the migration shows in the list (056).
        Migration,

        // The names the side bar's item factory and view models read.
        Local = LocalLockerItem,
        Cloud = CloudLockerItem,
        Inaccessible = InaccessibleLockerItem,
        Outdated = OutdatedLockerItem
    }
}
