namespace EvriLix.Core.Enums
{
    /// <summary>
    /// A file's sync state as the file explorer and the info panel show it.
    /// </summary>
    public enum FileStatusEnum
    {
        Undefined,
        Synced,
        Success,
        Mixed,
        Upload,
        Uploading,
        Downloading,
        Offloaded
    }
}
