namespace EvriLix.Data.Enums {

    /// <summary>
    /// Where the signed-in user stands between sign-in, key chain unlock and key migration; None is 0, the status before any check.
    /// </summary>
    public enum AuthenticationStatusEnum {
        None,
        Unknown,
        Undefined,
        Unauthenticated,
        AuthenticationRequired,
        LoginSuccessful,
        Authenticated,
        RequestOrg,
        OrganizationInvitePending,
        NeedsPassword,
        NeedsNewPassword,
        EnterPassword,
        KeyChainNotCreated,
        KeyChainRetrievalError,
        NeedsKeyChainRecovery,
        NeedsKeyChainMigration,
        LegacyRecoveryNeedsCreation,
        LegacyMigrationPending,
        MigrationRequired,
        MigratingKeyChain,
        MigratingContainerKeys,
        IdentityMigrationRequired,
        IdentityMigrationPending,
        IdentityMigrationCompleted,
        Completed,
        Failed,
        GlobalServiceError,
        UnknownError
    }
}
