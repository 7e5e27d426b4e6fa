/*
 * Registers the host's common services with Autofac as singletons, and each nested module, one per
 * runtime mode, adds its own IInitChain implementation on top. Every nested Load calls base.Load
 * first, so the common registrations always precede the mode-specific ones. Within this file only
 * V4 registers ShutdownChain.
 */
using Autofac;
using EvriLix.Shared.Contracts;

namespace EvriLix.App;

public class AppModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<LaunchArgsWatcher>()
            .As<ILaunchArgsWatcher>()
            .SingleInstance();
        // AutoActivate makes Autofac create this singleton as soon as the container is built, not
        // on first resolve; DalneRioRunner builds it on the thread that runs Main.
        builder.RegisterType<MainThreadScheduler>()
            .As<IMainThreadScheduler>()
            .AutoActivate()
            .SingleInstance();
        // AsImplementedInterfaces exposes this one singleton under every interface the class
        // implements, so all of them share one object.
        builder.RegisterType<MainWindowService>()
            .AsImplementedInterfaces()
            .SingleInstance();
        builder.RegisterType<StartupChain>()
            .As<IStartupChain>()
            .SingleInstance();
        builder.RegisterType<LaunchFlags>()
            .As<ILaunchFlags>()
            .SingleInstance();
        builder.RegisterType<WindowShowingService>()
            .As<IWindowShowingService>()
            .SingleInstance();
        // Registered here, with the WPF host: SharedModule is built without WPF.
        builder.RegisterType<EvriLix.Shared.TimeProvidersSource>()
            .As<ITimeProvidersSource>()
            .As<EvriLix.Shared.Contracts.Reactive.ITimeProvidersSource>()
            .SingleInstance();
    }

    public class V3 : AppModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<InitChain>()
                .As<IInitChain>()
                .SingleInstance();
        }
    }

    public class V4 : AppModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<InitChainV4>()
                .As<IInitChain>()
                .SingleInstance();

            // Registered as its concrete type, not an interface, because
            // DalneRioRunner.ShutdownAsync resolves ShutdownChain directly.
            builder.RegisterType<ShutdownChain>()
                .SingleInstance();
        }
    }
        
    public class Migration : AppModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
                
            builder.RegisterType<InitChainForMigration>()
                .As<IInitChain>()
                .SingleInstance();
        }
    }
}
