/*
 * Registers MediatR in Autofac, with one mediator per lifetime scope and a ServiceFactory that
 * resolves handlers and other requested types from the container.
 */
using Autofac;
using MediatR;

namespace EvriLix.Infrastructure.Mediator {
    public class MediatorModule : Module {
        protected override void Load(ContainerBuilder builder) {
            base.Load(builder);

            builder.RegisterType<MediatR.Mediator>()
                .As<IMediator>()
                .InstancePerLifetimeScope();

            builder.Register<ServiceFactory>(context => {
                // A context resolved here stays usable after the lambda returns, unlike the
                // registration-time context.
                var c = context.Resolve<IComponentContext>();
                return t => c.Resolve(t);
            });
        }
    }
}
