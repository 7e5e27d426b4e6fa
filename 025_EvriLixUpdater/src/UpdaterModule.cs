/*
 * Autofac module that wires up the updater. Most components are single shared instances, except
 * ProductHost, which is built anew for each resolution. Toast handlers are registered several
 * times under IWindowsToastHandler, first the background ones and then the forced ones.
 * Forced-update registration goes through a virtual method that Migration overrides with an empty
 * body, so that variant has no forced-update manager, checker or handlers. V3 and V4 keep the base
 * set unchanged.
 */
using Autofac;
using EvriLix.Shared.Contracts;
using Melranex.Common.Validation.FileSigning;

namespace EvriLix.Updater
{
    public class UpdaterModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Registering with AsImplementedInterfaces exposes one shared object through both its
            // writer and reader interfaces, so the values written are the values the summary
            // reads.
            builder
                .RegisterType<UpdaterState>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder
                .RegisterType<UpdaterServiceClient>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder
                .RegisterType<UpdaterLauncherCommunicator>()
                .As<IUpdaterLauncherCommunicator>()
                .SingleInstance();

            // InstancePerDependency gives every consumer its own ProductHost.
            builder
                .RegisterType<ProductHost>()
                .AsSelf()
                .InstancePerDependency();

            builder
                .RegisterType<FileSigningValidator>()
                .As<IFileSigningValidator>()
                .SingleInstance();

            builder
                .RegisterType<InteractiveUpdateLauncher>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // Order matters: Autofac treats the last registration of an interface as the default
            // for a single resolve. In the base module the default IWindowsToastHandler is
            // ForcedUpdateSystemRebootToastHandler; in Migration it is
            // BackgroundUpdateSystemRebootToastHandler.
            RegisterBackgroundUpdateComponents(builder);
            RegisterForcedUpdateComponents(builder);
        }

        private static void RegisterBackgroundUpdateComponents(ContainerBuilder builder)
        {
            builder
                .RegisterType<BackgroundUpdateManager>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder
                .RegisterType<BackgroundUpdateChecker>()
                .As<IBackgroundUpdateChecker>()
                .SingleInstance();

            // IWindowsToastHandler has several registrations, and consumers that take
            // IEnumerable<IWindowsToastHandler> receive every one of them.
            builder
                .RegisterType<BackgroundUpdateAppShutdownToastHandler>()
                .As<IWindowsToastHandler>()
                .SingleInstance();

            builder
                .RegisterType<BackgroundUpdateRestartAppToastHandler>()
                .As<IWindowsToastHandler>()
                .SingleInstance();

            builder
                .RegisterType<BackgroundUpdateSystemRebootToastHandler>()
                .As<IWindowsToastHandler>()
                .SingleInstance();
        }

        /// <summary>
        /// Virtual so that a subclass can replace or drop every forced-update registration at once.
        /// </summary>
        protected virtual void RegisterForcedUpdateComponents(ContainerBuilder builder)
        {
            builder
                .RegisterType<ForcedUpdateManager>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // AutoActivate builds the checker when the container is built, even if nothing
            // requests it.
            builder
                .RegisterType<ForcedUpdateBackgroundChecker>()
                .AsSelf()
                .SingleInstance()
                .AutoActivate();

            builder
                .RegisterType<ForcedUpdateAppShutdownToastHandler>()
                .As<IWindowsToastHandler>()
                .SingleInstance();

            builder
                .RegisterType<ForcedUpdateRetryToastHandler>()
                .As<IWindowsToastHandler>()
                .SingleInstance();

            builder
                .RegisterType<ForcedUpdateSystemRebootToastHandler>()
                .As<IWindowsToastHandler>()
                .SingleInstance();
        }

        public class V3 : UpdaterModule
        {
        }

        public class V4 : UpdaterModule
        {
        }

        /// <summary>
        /// The empty override removes the forced-update manager, the auto-activated checker and the
        /// forced toast handlers.
        /// </summary>
        public class Migration : UpdaterModule
        {
            protected override void RegisterForcedUpdateComponents(ContainerBuilder builder)
            {
            }
        }
    }
}
