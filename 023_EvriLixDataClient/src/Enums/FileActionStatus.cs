namespace EvriLix.Data.Client.Enums
{
    /// <summary>
    /// Outcome of a file action; Success is the default value 0.
    /// </summary>
    public enum FileActionStatus
    {
        Success,
        VolumeDoesNotExist,
        ItemIsReadOnly,
        ItemDoesNotExist,
        ItemIsInUse,
        NoUsage,
        Failure
    }
}
