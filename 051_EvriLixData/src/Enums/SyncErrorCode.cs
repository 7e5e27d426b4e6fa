namespace EvriLix.Data.Enums
{
    /// <summary>
    /// The error that the cloud sync reports for a file or a run.
    /// </summary>
    public enum SyncErrorCode
    {
        tooLarge
    }
}
