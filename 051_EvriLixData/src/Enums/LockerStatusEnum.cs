namespace EvriLix.Data.Enums {

    /// <summary>
    /// Members are numbered by declaration order from None at 0, so inserting or reordering changes
    /// any stored or compared numeric value.
    /// </summary>
    public enum LockerStatusEnum {

        /// <summary>
        /// Locker doesn't have current link status.
        /// </summary>
        None,

        /// <summary>
        /// Status of locker that are synced between a local and cloud version.
        /// </summary>
        Synced,

        /// <summary>
        /// Status of locker that are currently syncing between a local and cloud version.
        /// </summary>
        Syncing,

        /// <summary>
        /// Status of cloud the locker that has no local version and are not synced.
        /// </summary>
        Offloaded,

        /// <summary>
        /// Post-link cloud locker status when local and/or cloud locker haven't done sync attempt yet
        /// </summary>
        Offline,

        /// <summary>
        /// It has some health or conflict issues.
        /// </summary>
        PartiallySynced,

        /// <summary>
        /// It no longer can be found on computer (but still have locker in app)
        /// </summary>
        NotFound,

        /// <summary>
        /// The locker is waiting to be synced
        /// </summary>
        WaitingForSync,

        /// <summary>
        /// There are symlinked lockers with different states, but all lockers in that group are considered as successfully synced.
        /// </summary>
        Mixed,
    }
}
