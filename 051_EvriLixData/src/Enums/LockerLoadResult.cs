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
        Loaded = Success,

        // The names that 046's CurrentContainer returns: no container to load, a failed call to the tray,
        // content that is no locker's (an own value), and the mount's two failures.
        ErrorLock = LockerDoesNotExists,
        ErrorGateway = Error,
        ErrorBadLockerContent = Error + 1,
        ErrorContainerAlreadyMounted = AlreadyMounted,
        ErrorFileSystemOperationFailure = MountFailed,

        // The names that 046's LockerLoaderService reads: a locked key chain asks for the master password,
        // a missing locker, the mount's failures, and two of its own (own values).
        MasterPasswordLost = KeyChainLocked,
        FolderNotFound = LockerDoesNotExists,
        DeviceIsMissingAccess = NoPermission,
        MountPointCreationFailure = MountFailed,
        MountingNotSupportedOnFileSystem = MountabilityFailure,
        CantMountTwice = AlreadyMounted,
        InvalidParentFolder = ErrorBadLockerContent + 1,
        FreshInstallWithoutLockerFile = InvalidParentFolder + 1
    }
}
