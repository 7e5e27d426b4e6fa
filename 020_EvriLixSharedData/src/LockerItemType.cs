namespace EvriLix.Shared.Data
{
    public enum LockerItemType
    {
        /// <summary>
        /// Same order as ExportedItemType, so values convert by cast.
        /// </summary>
        Directory,
        File
    }
}
