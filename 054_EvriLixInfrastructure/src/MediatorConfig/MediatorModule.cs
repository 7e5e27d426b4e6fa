/*
 * Registers CustomMediator as IMediator, one per lifetime scope, and MediatorServiceProvider as
 * the IServiceProvider that CustomMediator's public constructor receives.
 */
using Autofac;
using MediatR;
using System;

namespace EvriLix.Infrastructure.MediatorConfig
{
    public class MediatorModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<CustomMediator>().As<IMediator>().InstancePerLifetimeScope();

            builder.RegisterType<MediatorServiceProvider>().As<IServiceProvider>();
        }
    }
}
