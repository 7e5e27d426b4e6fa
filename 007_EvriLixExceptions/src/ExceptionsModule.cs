/*
 * Autofac module that registers the open generic and plain exception handlers under their
 * contracts, and the four sub-handlers as ISubHandler.
 */
using Autofac;

using EvriLix.Shared.Contracts;

namespace EvriLix.Exceptions;

public class ExceptionsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        RegisterPublicServices(builder);
    }

    public static void RegisterPublicServices(ContainerBuilder builder)
    {
        builder.RegisterGeneric(typeof(ExceptionHandler<>))
            .As(typeof(IExceptionHandler<>));
        builder.RegisterType<ExceptionHandler>().As<IExceptionHandler, Shared.Contracts.Exceptions.IExceptionHandler>();

        RegisterInternal(builder);
    }

    private static void RegisterInternal(ContainerBuilder builder)
    {
        // Autofac keeps registration order for collections, so the handler's ISubHandler array
        // runs logging, then notification, reporting and crash handling.
        builder.RegisterType<LogHandler>().As<ISubHandler>();
        builder.RegisterType<NotificationHandler>().As<ISubHandler>();
        builder.RegisterType<ReportSenderHandler>().As<ISubHandler>();
        builder.RegisterType<CrashHandler>().As<ISubHandler>();
    }

    /// <summary>
    /// V3, V4 and Migration add nothing and register the same services.
    /// </summary>
    public class V3 : ExceptionsModule
    {
    }

    public class V4 : ExceptionsModule
    {
    }

    public class Migration : ExceptionsModule
    {
    }
}
