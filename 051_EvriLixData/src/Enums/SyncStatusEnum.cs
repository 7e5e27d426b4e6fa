namespace EvriLix.Data.Enums {

    /// <summary>
    /// NoStatus is 0; members are numbered by order, so add new ones at the end to keep existing
    /// values.
    /// </summary>
    public enum SyncStatusEnum {

        NoStatus,
        FatalError,
        NormalError,
        SoftError,
        Success,
        Conflict,
        FileIgnored,
        FileLocked,
        Restoration,
        DetailError,

        /// <summary>
        /// Is server blacklisted by antivirus or firewall.
        /// </summary>
        BlacklistedError,

        /// <summary>
        /// File size exceeds free amount of space in cloud storage.
        /// </summary>
        FileTooLarge

    }
}
