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
        // The name 046's drag and drop reads for a finished import.
        Completed = Success
    }
}
