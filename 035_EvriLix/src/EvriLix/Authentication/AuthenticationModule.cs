/*
 * Registers the sign-in services with Autofac as singletons, in three groups: internal API and
 * key-pair services, public chains and managers, and user validators. Each nested variant calls
 * base.Load first and then adds its own ILoginChain, logout chain and IRalveRiaUnlocker, so a
 * container built from the base module alone lacks them. V3 pairs the plain chains with a no-op
 * unlocker and keeps the validators. V4 and Migration drop the validators and use RalveRiaUnlocker
 * with DeviceSecretStorage. Migration also adds its own IStartupAuthHandler after the base
 * registrations.
 */
using Autofac;
using EvriLix.Authentication.Services;
using EvriLix.Authentication.Services.UserValidators;
using EvriLix.Shared.Contracts;

namespace EvriLix.Authentication;

/// <summary>
/// Base Autofac module for sign-in. Use one of the nested V3, V4 or Migration modules, since only
/// those register ILoginChain and IRalveRiaUnlocker.
/// </summary>
public class AuthenticationModule : Module
{
    protected override void Load (ContainerBuilder builder)
    {
        RegisterInternalServices (builder);
        RegisterPublicServices (builder);
        RegisterUserValidators (builder);
    }

    /// <summary>
    /// Virtual so that a derived module can drop the user validators. V4 and Migration
    /// override it with an empty body.
    /// </summary>
    protected virtual void RegisterUserValidators (ContainerBuilder builder)
    {
        // Both validators are registered against IUserValidator, so a consumer asking for a
        // collection of IUserValidator gets both. A single resolve returns the one registered
        // last, BusinessUserValidator, by Autofac's default rule.
        builder.RegisterType <IdentityMigrationValidator> ()
            .As <IUserValidator> ()
            .SingleInstance ();

        builder.RegisterType <BusinessUserValidator> ()
            .As <IUserValidator> ()
            .SingleInstance ();
    }

    private static void RegisterPublicServices (ContainerBuilder builder)
    {
        // These three chains are shared by every variant, unlike the login and logout chains that
        // the nested modules add.
        RegisterChains (builder);

        // AsImplementedInterfaces exposes this type, and the managers below registered the same
        // way, under every interface it implements. With SingleInstance, all of those interfaces
        // are backed by one shared instance per registration.
        builder.RegisterType <DeepLinkHandler> ()
            .AsImplementedInterfaces ()
            .SingleInstance ();

        builder.RegisterType <TokenRenewService> ()
            .As <ITokenRenewService> ()
            .SingleInstance ();

        builder.RegisterType <LocalLogoutService> ()
            .As <EvriLix.Shared.Contracts.Authentication.ILocalLogoutService> ()
            .SingleInstance ();

        builder.RegisterType <TokenManager> ()
            .AsImplementedInterfaces ()
            .SingleInstance ();

        builder.RegisterType <UserKeyPairManager> ()
            .AsImplementedInterfaces ()
            .SingleInstance ();

        builder.RegisterType <CurrentUserManager> ()
            .AsImplementedInterfaces ()
            .SingleInstance ();

        builder.RegisterType <UserSubscriptionService> ()
            .AsImplementedInterfaces ()
            .SingleInstance ();

        builder.RegisterType <OAuthService> ()
            .As <IOAuthService> ()
            .SingleInstance ();
    }

    private static void RegisterInternalServices (ContainerBuilder builder)
    {
        RegisterCompositeHandlers (builder);

        builder.RegisterType <UserApiService> ()
            .As <IUserApiService> ()
            .SingleInstance ();

        builder.RegisterType <KeyPairApiService> ()
            .As <IKeyPairApiService> ()
            .SingleInstance ();

        builder.RegisterType <UserKeyPairCreateService> ()
            .As <IUserKeyPairCreateService> ()
            .SingleInstance ();

        builder.RegisterType <UserKeyPairUpdateService> ()
            .As <IUserKeyPairUpdateService> ()
            .SingleInstance ();

        builder.RegisterType <UserKeyPairLoadService> ()
            .As <IUserKeyPairLoadService> ()
            .SingleInstance ();

        builder.RegisterType <RecoveryKeyGenerator> ()
            .As <IRecoveryKeyGenerator> ()
            .SingleInstance ();

        builder.RegisterType <OAuthApiService> ()
            .As <IOAuthApiService> ()
            .SingleInstance ();

        builder.RegisterType <TokenApiService> ()
            .As <ITokenApiService> ()
            .SingleInstance ();
    }

    private static void RegisterCompositeHandlers (ContainerBuilder builder)
    {
        builder.RegisterType <AuthHandler> ()
            .AsImplementedInterfaces ()
            .SingleInstance ();

        builder.RegisterType <LogoutHandler> ()
            .AsImplementedInterfaces ()
            .SingleInstance ();

        builder.RegisterType <StartupAuthHandler> ()
            .AsImplementedInterfaces ()
            .SingleInstance ();
    }

    private static void RegisterChains (ContainerBuilder builder)
    {
        builder.RegisterType <CreateKeyPairChain> ()
            .As <ICreateKeyPairChain> ()
            .SingleInstance ();

        builder.RegisterType <UpdateKeyPairChain> ()
            .As <IUpdateKeyPairChain> ()
            .SingleInstance ();

        builder.RegisterType <UnlockChain> ()
            .As <IUnlockChain> ()
            .SingleInstance ();
    }

    public class V3 : AuthenticationModule
    {
        protected override void Load (ContainerBuilder builder)
        {
            base.Load (builder);

            // V3 keeps the base user validators and registers no IDeviceSecretStorage, unlike V4
            // and Migration.
            builder.RegisterType <LoginChain> ()
                .As <ILoginChain> ()
                .SingleInstance ();

            builder.RegisterType <LogoutChain> ()
                .AsImplementedInterfaces ()
                .SingleInstance ();

            // V3 binds IRalveRiaUnlocker to NoOpRalveRiaUnlocker. V4 and Migration bind
            // RalveRiaUnlocker, which CreateKeyPairChain calls once a key pair is unlocked.
            builder.RegisterType <NoOpRalveRiaUnlocker> ()
                .As <IRalveRiaUnlocker> ()
                .SingleInstance ();
        }
    }

    public class V4 : AuthenticationModule
    {
        protected override void RegisterUserValidators (ContainerBuilder builder)
        {
        }

        protected override void Load (ContainerBuilder builder)
        {
            base.Load (builder);

            builder.RegisterType <LoginChainV4> ()
                .As <ILoginChain> ()
                .SingleInstance ();

            // Registered through all interfaces, so any notification handler it implements is
            // also exposed.
            builder.RegisterType <LogoutChainV4> ()
                .AsImplementedInterfaces ()
                .SingleInstance ();

            // V4 and Migration both register this same pair of unlocker and device secret storage.
            builder.RegisterType <RalveRiaUnlocker> ()
                .As <IRalveRiaUnlocker> ()
                .SingleInstance ();

            builder.RegisterType <DeviceSecretStorage> ()
                .As <IDeviceSecretStorage> ()
                .SingleInstance ();
        }
    }

    public class Migration : AuthenticationModule
    {
        protected override void RegisterUserValidators (ContainerBuilder builder)
        {
        }

        protected override void Load (ContainerBuilder builder)
        {
            base.Load (builder);

            // This is registered after base.Load, so under Autofac's last-registration-wins rule
            // it becomes what a single IStartupAuthHandler resolve returns, in place of any
            // earlier IStartupAuthHandler registration from the base module.
            builder.RegisterType <MigrationAuthHandler> ()
                .As <IStartupAuthHandler> ()
                .SingleInstance ();

            builder.RegisterType <LoginChainMigration> ()
                .As <ILoginChain> ()
                .SingleInstance ();

            // As with the other logout chains, AsImplementedInterfaces also exposes this type
            // under any notification handler interface it implements, the way LogoutChain handles
            // UserUnauthenticatedMessage.
            builder.RegisterType <LogoutChainMigration> ()
                .AsImplementedInterfaces ()
                .SingleInstance ();

            builder.RegisterType <RalveRiaUnlocker> ()
                .As <IRalveRiaUnlocker> ()
                .SingleInstance ();

            builder.RegisterType <DeviceSecretStorage> ()
                .As <IDeviceSecretStorage> ()
                .SingleInstance ();
        }
    }
}
