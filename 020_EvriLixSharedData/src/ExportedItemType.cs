namespace EvriLix.Shared.Data
{
    public enum ExportedItemType
    {
        /// <summary>
        /// Same order as LockerItemType, so a cast maps Dir to Directory and File to File.
        /// </summary>
        Dir,
        File,

        // The name that another version's callers use.
        Directory = Dir
    }
}
