namespace EvriLix.Shared.Data
{
    public enum LockerItemType
    {
        /// <summary>
        /// Same order as ExportedItemType, so values convert by cast.
        /// </summary>
        Directory,
        File,

        // A locker's own entry is a directory.
        Locker = Directory
    }
}
