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
        // 046's file importer: the import did not run (the destination's volume check failed).
        Cancelled,
        // The names 046's drag and drop and file importer read for a finished or failed import.
        Completed = Success,
        Failed = Failure,
        // The names 046's explorer opening handler returns.
        NotFound = ItemDoesNotExist,
        BlockedByMissingVolume = VolumeDoesNotExist,
        InsufficientRights = ItemIsInUse,
        Error = Failure
    }
}
