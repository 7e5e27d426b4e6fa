using Autofac;
using EvriLix.COM.Contracts;
using EvriLix.COM.ShellServiceProviders;

namespace EvriLix.COM;

/// <summary>
/// Registers the shell thumbnail handlers' factory and the shell objects' registrar; every engine version (V3, V4,
/// Migration) uses the same ones.
/// </summary>
public class ComModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<WindowsThumbnailHandlerFactory>().As<IWindowsThumbnailHandlerFactory>().SingleInstance();
        builder.RegisterType<NoOpComRegistrar>().As<EvriLix.Shared.Contracts.IComRegistrar>().SingleInstance();
    }

    public class V3 : ComModule
    {
    }

    public class V4 : ComModule
    {
    }

    public class Migration : ComModule
    {
    }
}
