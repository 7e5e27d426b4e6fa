using Autofac;
using MediatR;
using EvriLix.CloudFilter.CallbackHandlers;
using EvriLix.CloudFilter.Services;
using EvriLix.Shared.Contracts;

#pragma warning disable CS0618 // Type or member is obsolete
namespace EvriLix.CloudFilter
{
    /// <summary>
    /// Base module that registers the shared Cloud Filter dependencies (sync root management,
    /// callback dispatching, fetch/cancel/dehydrate handlers, fetch-data replier and the Cloud Filter APIs).
    /// </summary>
    public class CloudFilterModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<SyncRootManager>().AsSelf().As<ISyncRootManager>().As<Shared.Contracts.CloudFilter.ISyncRootManager>().SingleInstance();
            builder.RegisterType<CallbackAdapter>().AsSelf().As<ICallbacksSource>().SingleInstance();
            // Wraps the CallbackAdapter registration so that every resolution of ICallbacksSource
            // goes through CallbackLockGuard.
            builder.RegisterDecorator<CallbackLockGuard, ICallbacksSource>();
            // The sync engine's copy of the contract resolves to the same guarded instance.
            builder.Register(c => (Shared.Contracts.Reactive.Observable.ICallbacksSource)c.Resolve<ICallbacksSource>())
                .As<Shared.Contracts.Reactive.Observable.ICallbacksSource>();
            builder.RegisterType<SyncRootRegistrar>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<FetchDataCallbackHandler>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<CancelFetchDataCallbackHandler>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<DehydrateCallbackHandler>().As<IDehydrateCallbackHandler>().SingleInstance();
            // One singleton serves both replier interfaces, so both resolve to the same instance.
            builder.RegisterType<FetchDataCallbackReplier>().As<IFetchDataCallbackReplier>().As<IUnsafeFetchDataCallbackReplier>().SingleInstance();
            // Open generic: one CloudFilterApi singleton is created per closed type argument, and
            // each is wrapped by CloudFilterApiLogger below.
            builder.RegisterGeneric(typeof(CloudFilterApi<>)).As(typeof(ICloudFilterApiBase<>)).SingleInstance();
            builder.RegisterGenericDecorator(typeof(CloudFilterApiLogger<>), typeof(ICloudFilterApiBase<>));
            // V3 and V4 API wrappers are both registered in every shell; the shells differ only in
            // the guard and identity provider they add.
            builder.RegisterType<CloudFilterApiV3>().As<ICloudFilterApi>().SingleInstance();
            builder.RegisterType<CloudFilterApiV4>().As<ICloudFilterApiV4>().SingleInstance();
            builder.RegisterType<RawPlaceholderWriter>().As<IRawPlaceholderWriter>().SingleInstance();
            builder.RegisterType<SyncRootPathProvider>().AsImplementedInterfaces().SingleInstance();
        }

        /// <summary>Cloud Filter V3 shell: registers the <see cref="IDehydrationGuard"/> and a no-op
        /// <see cref="ISyncRootIdentityProvider"/>.</summary>
        public class V3 : CloudFilterModule
        {
            protected override void Load(ContainerBuilder builder)
            {
                // The base registrations must load first; the lines below then add what is
                // specific to V3.
                base.Load(builder);
                builder.RegisterType<DehydrationGuard>().As<IDehydrationGuard>().SingleInstance();
                // V3 still takes an ISyncRootIdentityProvider, but it is the no-op version.
                builder.RegisterType<NoOpSyncRootIdentityProvider>().As<ISyncRootIdentityProvider>().SingleInstance();
            }
        }

        /// <summary>Cloud Filter V4 shell: registers the <see cref="ISyncRootIdentityProvider"/> and
        /// the journal's <see cref="IDehydrationGuard"/>.</summary>
        public class V4 : CloudFilterModule
        {
            protected override void Load(ContainerBuilder builder)
            {
                base.Load(builder);
                builder.RegisterType<RalveRiaDehydrationGuard>().As<IDehydrationGuard>().As<Shared.Contracts.CloudFilter.IDehydrationGuard>().SingleInstance();
                builder.RegisterType<SyncRootIdentityProvider>().As<ISyncRootIdentityProvider>().SingleInstance();
            }
        }

        /// <summary>
        /// Migration shell for the V3→V4 upgrade process: registers both the
        /// <see cref="IDehydrationGuard"/> and the <see cref="ISyncRootIdentityProvider"/>.
        /// </summary>
        public class Migration : CloudFilterModule
        {
            protected override void Load(ContainerBuilder builder)
            {
                base.Load(builder);
                // During the upgrade both the dehydration guard and the real identity provider are
                // available at once.
                builder.RegisterType<DehydrationGuard>().As<IDehydrationGuard>().SingleInstance();
                builder.RegisterType<SyncRootIdentityProvider>().As<ISyncRootIdentityProvider>().SingleInstance();
            }
        }
    }
}
#pragma warning restore CS0618 // Type or member is obsolete
