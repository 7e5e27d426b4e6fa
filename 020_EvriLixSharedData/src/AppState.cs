/*
 * Application states: the twenty primary members take values 0 to 19 in declared order, as their
 * trailing comments record, and every later member reuses one of those values. Because values are
 * shared, comparing, switching on or storing an AppState cannot tell an alias from its primary
 * name. Two of them can't be separate case labels in one switch, and turning a shared value into
 * text may give any of its names.
 */
namespace EvriLix.Shared.Data
{
    public enum AppState
    {
        LoggedOut, //0
        CreateIdentity, //1
        InvalidUser, //2
        OldAccount, //3
        Locked, //4
        Idle, //5
        Paused, //6
        Syncing, //7
        NoNetwork, //8
        SyncError, //9
        ForcedUpdate, //10
        MachineTimeOutOfSync, //11
        Migration, //12
        CertificateExpired, //13
        ResourcesReconciledAndLocked, //14
        DownwardSyncSuspended, //15
        BackupError, //16
        Processing, //17
        IdentityMigrationRequired, //18
        /// <summary>
        /// Add new primary states after this one; inserting one earlier would shift every numbered
        /// value after it.
        /// </summary>
        SYNC_MIGRATING, //19

        // The same states under the names that other versions' callers read and set.
        UserLoggedOut = LoggedOut, Unauthenticated = LoggedOut, Uninitialized = LoggedOut,
        LoggedInNotUnlocked = CreateIdentity, NoUsers = CreateIdentity,
        Business = InvalidUser, ProlongedAuthenticationError = InvalidUser, LockPasswordAttemptsExceeded = InvalidUser,
        LockUsedByOtherComputer = OldAccount, OldLockersState = OldAccount,
        MainRequested = OldAccount, ModalsClosed = OldAccount,
        LoggedIn = Locked, MountDriveAndLock = Locked, Authenticated = Locked,
        SyncEngineConnecting = Locked, Unlock = Locked,
        ResourcesReconciledAndUnlocked = Idle, Synced = Idle, Online = Idle, UnlockedSyncEngineConnected = Idle,
        /// <summary>
        /// SyncPause and SyncResume both equal Paused, so this enum alone cannot tell a pause
        /// request from a resume.
        /// </summary>
        SyncPause = Paused, SyncResume = Paused, SyncPausedNetworkMeteredOff = Paused,
        SyncPausedBatterySaverOn = Paused, SyncPausedNetworkOffline = Paused,
        SyncInProgress = Syncing, UnlockedSyncInProgress = Syncing, Unlocked = Syncing, SYNC_URGENT = Syncing,
        ConnectionLost = NoNetwork, Offline = NoNetwork, UnlockedSyncOffline = NoNetwork,
        Malfunctioned = SyncError,
        UpdateInstalling = ForcedUpdate, OutdatedApp = ForcedUpdate, ForceUpdateState = ForcedUpdate,
        WrongSystemTime = MachineTimeOutOfSync, DateTimeOutOfSync = MachineTimeOutOfSync,
        CertificateExpiredState = CertificateExpired,
        LockedSyncEngineConnected = ResourcesReconciledAndLocked, AppSynced = ResourcesReconciledAndLocked
    }
}
