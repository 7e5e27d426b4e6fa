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
        Failure,

        // The name that 046's file explorer reads.
        Fail = Failure
    }
}
