namespace EvriLix.Shared.Data
{
    public enum AppState
    {
        /// <summary>
        /// The trailing numbers mirror the implicit values; inserting a member shifts every later
        /// value and those comments.
        /// </summary>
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
        CertificateExpired //13
    }
}
