/*
 * Builds the Autofac registrations for the desktop UI. The base Load registers the shared screens,
 * dialogs, settings tabs and services, then adds the forced-update screens through
 * RegisterForcedUpdateComponents. The nested V3 and V4 modules call base.Load first and then add
 * their own shell, job-activity factory and extra services. Autofac treats the last registration
 * of a service as its default, so their later registrations take precedence over base ones for the
 * same service. Most components are single instances, so view models keep their state for the life
 * of the container.
 */
using Autofac;
using EvriLix.Shared.Contracts;

namespace EvriLix.UI;

public partial class UiModule : Module
{
    /// <summary>
    /// Registers the components shared by V3 and V4, which reach it through base.Load before adding
    /// their own. Order matters where several types share one service, as with TabButtonViewModel.
    /// </summary>
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<MainWindow>()
            .AsSelf()
            .As<IMainWindowActivityService>()
            .SingleInstance();

        builder.RegisterType<UserQuotaInfoViewModel>()
            .AsImplementedInterfaces()
            .AsSelf()
            .SingleInstance();

        // No lifetime call, so Autofac's default gives a new instance per resolve.
        builder.RegisterType<EvriLixKeyViewModel>();

        builder.RegisterType<UnlockedContainerViewModel>()
            .AsImplementedInterfaces()
            .AsSelf()
            .SingleInstance();

        // Registered only as ISyncActionRowsSource, so the container cannot resolve the concrete
        // SyncActionRowsSource.
        builder.RegisterType<SyncActionRowsSource>()
            .As<ISyncActionRowsSource>()
            .SingleInstance();

        builder.RegisterType<WelcomeScreenViewModel>()
            .AsImplementedInterfaces()
            .AsSelf()
            .SingleInstance();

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

        builder.RegisterType<MainSettingsViewModel>()
            .AsImplementedInterfaces()
            .AsSelf()
            .SingleInstance();

        builder.RegisterType<ActivityListViewModel>()
            .AsImplementedInterfaces()
            .AsSelf()
            .SingleInstance();

        builder.RegisterType<AccountTabViewModel>()
            .AsImplementedInterfaces()
            .AsSelf()
            .SingleInstance();

        builder.RegisterType<AppearanceTabViewModel>()
            .AsImplementedInterfaces()
            .AsSelf()
            .SingleInstance();

        builder.RegisterType<SettingsTabViewModel>()
            .AsImplementedInterfaces()
            .AsSelf()
            .SingleInstance();

        builder.RegisterType<PasswordAndHelpTabViewModel>()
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

        builder.RegisterType<VersionSettingBarViewModel>()
            .AsImplementedInterfaces()
            .AsSelf()
            .SingleInstance();

        // Support Tools
        builder.RegisterType<SupportToolsViewModel>()
            .AsSelf()
            .SingleInstance();

        // InstancePerDependency gives every resolve its own dialog view model, so one shown
        // dialog's instance is not reused for the next.
        builder.RegisterType<HugeUploadWarningDialogViewModel>()
            .AsSelf()
            .InstancePerDependency();

        builder.RegisterType<WhatsNewDialogViewModel>()
            .AsSelf()
            .InstancePerDependency();

        // All three tab view models register as TabButtonViewModel. Resolving
        // IEnumerable<TabButtonViewModel> yields all three in this order, while resolving a single
        // TabButtonViewModel returns the last registered, ViewInBrowserTabViewModel.
        builder.RegisterType<OpenFilesTabViewModel>()
            .As<TabButtonViewModel>()
            .AsImplementedInterfaces()
            .SingleInstance();

        builder.RegisterType<ProfileTabViewModel>()
            .As<TabButtonViewModel>()
            .AsImplementedInterfaces()
            .SingleInstance();

        builder.RegisterType<ViewInBrowserTabViewModel>()
            .As<TabButtonViewModel>()
            .AsImplementedInterfaces()
            .SingleInstance();

        builder.RegisterType<StylesManager>()
            .As<IStylesManager>()
            .SingleInstance();

        // AutoActivate creates this singleton when the container is built, so its constructor runs
        // at startup even if nothing resolves it.
        builder.RegisterType<MasterKeyValidator>()
            .AsImplementedInterfaces()
            .SingleInstance()
            .AutoActivate();

        // Exposed through all its interfaces and auto-activated. V3 and V4 later register a
        // factory as IJobActivityViewModelFactory, and that later registration becomes the default
        // for the interface. This instance is still created at build time.
        builder.RegisterType<JobActivityViewModelFactory>()
            .AsImplementedInterfaces()
            .SingleInstance()
            .AutoActivate();

        builder.RegisterType<SharingInvitationsListViewModel>()
            .AsSelf()
            .SingleInstance();

        // Per-dependency, so every resolve yields a separate SharingInvitationViewModel, while
        // SharingInvitationsListViewModel is one shared instance.
        builder.RegisterType<SharingInvitationViewModel>()
            .AsSelf()
            .InstancePerDependency();

        // The forced-update screens come from the base Load, so V3 and V4 get them through
        // base.Load. Migration overrides Load without calling base and does not get them.
        RegisterForcedUpdateComponents(builder);
    }

    /// <summary>
    /// The four screen view models are concrete-only singletons; ForcedUpdateScreenManager can be
    /// resolved only through its interfaces.
    /// </summary>
    private static void RegisterForcedUpdateComponents(ContainerBuilder builder)
    {
        builder.RegisterType<ForcedUpdateRequiredViewModel>()
            .AsSelf()
            .SingleInstance();

        builder.RegisterType<ForcedUpdateInProgressViewModel>()
            .AsSelf()
            .SingleInstance();

        builder.RegisterType<ForcedUpdateAppShutdownViewModel>()
            .AsSelf()
            .SingleInstance();

        builder.RegisterType<ForcedUpdateSystemRebootViewModel>()
            .AsSelf()
            .SingleInstance();

        // Unlike the screens above, this dialog view model is also exposed through its interfaces.
        builder.RegisterType<SystemRebootConfirmationDialogViewModel>()
            .AsImplementedInterfaces()
            .AsSelf()
            .SingleInstance();

        builder.RegisterType<ForcedUpdateScreenManager>()
            .AsImplementedInterfaces()
            .SingleInstance();
    }

    public class V3 : UiModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Must run first so that the registrations below override base ones for the same
            // service, such as IJobActivityViewModelFactory.
            base.Load(builder);

            builder.RegisterType<ShellViewModel>()
                .AsSelf()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<JobActivityViewModelFactory>()
                .As<IJobActivityViewModelFactory>()
                .SingleInstance();

            // AutoActivate with no As registers the service as its own type and builds it at
            // container build, so it is constructed even though no consumer needs to resolve it.
            builder.RegisterType<ForbiddenActionWarningService>()
                .AutoActivate()
                .SingleInstance();

            builder.RegisterType<BigLockerWarningService>()
                .AutoActivate()
                .SingleInstance();

            builder.RegisterType<FileInRootHandler>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<HugeUploadHandler>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // Created at container build like the two services above, and additionally resolvable
            // through its interfaces.
            builder.RegisterType<RootModificationWarningService>()
                .AutoActivate()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<NoOpSharingModalsManager>()
                .As<ISharingModalsManager>()
                .SingleInstance();

            builder.RegisterType<NoOpDebugMenu>()
                .As<IDebugMenu>()
                .SingleInstance();
        }
    }

    public class V4 : UiModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Same ordering rule as V3: base registrations come first, so V4's later ones win for
            // shared services.
            base.Load(builder);

            builder.RegisterType<ShellViewModel>()
                .AsSelf()
                .AsImplementedInterfaces()
                .SingleInstance();

            // Registered after base.Load, so JobActivityViewModelFactoryV4 is the default
            // IJobActivityViewModelFactory in V4, while the base JobActivityViewModelFactory is
            // still auto-activated.
            builder.RegisterType<JobActivityViewModelFactoryV4>()
                .As<IJobActivityViewModelFactory>()
                .SingleInstance();

            builder.RegisterType<NoOpDebugMenu>()
                .As<IDebugMenu>()
                .SingleInstance();

            builder.RegisterType<WhatsNewShowHandler>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<NoOpSharingModalsManager>()
               .As<ISharingModalsManager>()
               .SingleInstance();

            // The three sharing view models are per-dependency and fresh on each resolve, while
            // the two delete dialog view models below are singletons.
            builder.RegisterType<ManageAccessViewModel>()
                .AsSelf()
                .InstancePerDependency();

            builder.RegisterType<AddPeopleViewModel>()
                .AsSelf()
                .InstancePerDependency();

            builder.RegisterType<CopyLinkViewModel>()
                .AsSelf()
                .InstancePerDependency();

            builder.RegisterType<DeleteConsentDialogViewModel>()
                .AsImplementedInterfaces()
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<LargeDeleteDialogViewModel>()
                .AsImplementedInterfaces()
                .AsSelf()
                .SingleInstance();
        }
    }
}
