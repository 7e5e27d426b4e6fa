namespace EvriLix.Data.Enums {
    /// <summary>
    /// Success is 0, so default(LockerLoadResult) reads as success; members are numbered by order,
    /// so insert only at the end.
    /// </summary>
    public enum LockerLoadResult {
        Success,
        InvalidMasterPassword,
        NoPermission,
        UnsupportedLockerConfiguration,
        LockerDoesNotExists,
        AlreadyMounted,
        MountFailed,
        ReadOnlyMode,
        InitializationFailure,
        MissingMounter,
        InvalidSignature,
        LockerAlreadyExists,
        MountabilityFailure,
        KeyChainLocked,
        Error,

        // The names that the mounter of another version reads, for the same values.
        Ok = Success,
        NotEnoughPermission = NoPermission,
        Loaded = Success
    }
}
