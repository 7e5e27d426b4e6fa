namespace EvriLix.Data.Enums
{
    /// <summary>
    /// Kind of cloud item.
    /// </summary>
    public enum CloudItemType
    {
        File,
        Directory,
        Folder = Directory
    }
}
