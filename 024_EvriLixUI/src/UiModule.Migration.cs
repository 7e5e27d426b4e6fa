/*
 * Registers the view models and services of the migration UI with Autofac. Migration derives from
 * UiModule, but its Load does not call base.Load. A container built with it therefore holds only
 * the registrations below, without the base set or the forced-update screens. Almost every type is
 * a single instance shared across the container.
 */
using Autofac;
using EvriLix.Shared.Contracts;

namespace EvriLix.UI;

public partial class UiModule
{
    public class Migration : UiModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // One registration with SingleInstance backs both MainWindow and
            // IMainWindowActivityService, so both resolve to the same window object.
            builder.RegisterType<MainWindow>()
                .AsSelf()
                .As<IMainWindowActivityService>()
                .SingleInstance();

            // No lifetime is set, so Autofac's default applies and each resolve creates a new
            // EvriLixKeyViewModel, unlike the singletons around it.
            builder.RegisterType<EvriLixKeyViewModel>();

            builder.RegisterType<UnlockScreenViewModel>()
                .AsImplementedInterfaces()
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<LoginScreenViewModel>()
                .AsImplementedInterfaces()
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<SetUpWindowViewModel>()
                .AsImplementedInterfaces()
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<ResetMasterKeyDialogViewModel>()
                .AsImplementedInterfaces()
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<ResetRecoveryKeyDialogViewModel>()
                .AsImplementedInterfaces()
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<InvalidUserViewModel>()
                .AsImplementedInterfaces()
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<OldLockersErrorViewModel>()
                .AsImplementedInterfaces()
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<DateTimeOutOfSyncViewModel>()
                .AsImplementedInterfaces()
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<CertificateExpiredViewModel>()
                .AsImplementedInterfaces()
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<UnauthenticatedContainerViewModel>()
                .AsImplementedInterfaces()
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<LogOutConfirmationDialogViewModel>()
                .AsImplementedInterfaces()
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<StylesManager>()
                .As<IStylesManager>()
                .SingleInstance();

            // AutoActivate makes Autofac create the validator when the container is built rather
            // than on first use; without AsSelf it can be resolved only through its interfaces.
            builder.RegisterType<MasterKeyValidator>()
                .AsImplementedInterfaces()
                .SingleInstance()
                .AutoActivate();

            // The base Load does not register ISharingModalsManager or IDebugMenu, so each module
            // variant that needs them registers its own; here the no-op types fill both.
            builder.RegisterType<NoOpSharingModalsManager>()
                .As<ISharingModalsManager>()
                .SingleInstance();

            builder.RegisterType<NoOpDebugMenu>()
                .As<IDebugMenu>()
                .SingleInstance();

            // With no As call, MigrationViewModel is resolvable only as its own concrete type.
            builder.RegisterType<MigrationViewModel>()
                .SingleInstance();

            builder.RegisterType<MigrationShellViewModel>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<MigrationWarningService>()
                .As<IMigrationWarningService>()
                .SingleInstance();
        }
    }
}
