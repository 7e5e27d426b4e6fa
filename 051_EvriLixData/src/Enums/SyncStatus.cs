namespace EvriLix.Data.Enums
{
    /// <summary>
    /// Numeric values are explicit, so a stored or transmitted status keeps its meaning only while
    /// existing numbers stay unchanged.
    /// </summary>
    public enum SyncStatus
    {
        NoStatus = 0,

        FatalError = 1,

        NormalError = 2,

        SoftError = 3,

        Success = 4,

        Conflict = 5,

        FileIgnored = 6,

        FileLocked = 7,

        Restoration = 8,

        DetailError = 9,

        BlacklistedError = 10,

        FileTooLarge = 11,

        // A cloud file's sync state, under the names that the newer sync core's callers (049) give it.
        Operational = 12,

        Pushing = 13,

        Uploaded = 14,

        Synced = 15,

        UpToDate = 16,

        Inactive = 17,

        Offloaded = 18,

        Available = 19,

        Unavailable = 20,

        NotConnected = 21
    }
}
