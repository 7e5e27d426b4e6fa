namespace EvriLix.Data.Enums
{
    /// <summary>
    /// Kind of cloud item.
    /// </summary>
    public enum CloudItemType
    {
        File,
        Directory,
        Folder = Directory,
        // 046's onload/offload handler names a file of the explorer LocalFile.
        LocalFile = File,

        // The kinds that 049's handlers give the core's entries: a locker, or an entry they don't tell apart.
        Locker,
        Unknown
    }
}
