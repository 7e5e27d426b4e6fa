namespace EvriLix.Core.Enums
{
    /// <summary>
    /// The stage that a file's cloud transfer has reached, as the sync core's progress reports name it.
    /// </summary>
    public enum CloudProgressStatus
    {
        Undefined,
        Unknown,
        Locking,
        Unlocking,
        Uploading,
        Done,
        Completed,
        Delete,
        Deleted,
        RemoveStarted,
        Removing,
        Removed
    }
}
