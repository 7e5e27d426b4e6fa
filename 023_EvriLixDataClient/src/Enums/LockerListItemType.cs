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
        OutdatedLockerItem
    }
}
