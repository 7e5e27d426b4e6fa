/*
 * Autofac module that registers the V4 ralveria services, each as a single shared instance. It
 * first loads the nested MigrationOnly module, which registers a smaller set of services, then
 * adds the operation services, the event receiver, logging, quota and the real network change
 * relay. Logging decorators wrap the journal node, delete and share operations, so resolving those
 * interfaces yields the logger wrapping the registered implementation. MigrationOnly is public and
 * can be loaded on its own.
 */
using Autofac;
using EvriLix.Shared.Contracts;

namespace EvriLix.V4;

public class V4Module : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterModule<MigrationOnly>();

        // One registration is exposed under both the shared and the V4 interface, so with
        // SingleInstance both resolve to the same object.
        builder.RegisterType<RalveRiaSessionManager>().As<IRalveRiaSessionManager>().As<EvriLix.Shared.Contracts.V4.IRalveRiaSessionManager>().SingleInstance();
        
        builder.RegisterType<RalveRiaJournalNodeOperations>().As<IRalveRiaJournalNodeOperations>().As<EvriLix.Shared.Contracts.V4.IRalveRiaJournalNodeOperations>().SingleInstance();
        builder.RegisterDecorator<RalveRiaJournalNodeOperationsLogger, IRalveRiaJournalNodeOperations>();
        
        builder.RegisterType<RalveRiaUtils>().As<IRalveRiaUtils>().SingleInstance();
        
        builder.RegisterType<RalveRiaDeleteOperations>().As<IRalveRiaDeleteOperations>().SingleInstance();
        builder.RegisterDecorator<RalveRiaDeleteOperationsLogger, IRalveRiaDeleteOperations>();
        
        builder.RegisterType<RalveRiaShareOperations>().As<IRalveRiaShareOperations>().SingleInstance();
        builder.RegisterDecorator<RalveRiaShareOperationsLogger, IRalveRiaShareOperations>();

        builder.RegisterType<RalveRiaShareLinkOperations>().As<IRalveRiaShareLinkOperations>().SingleInstance();
        
        builder.RegisterType<RalveRiaEventReceiver>().As<IRalveRiaEventReceiver>().As<IRalveRiaChangesSource>().As<EvriLix.Shared.Contracts.Sharing.IRalveRiaChangesSource>().SingleInstance();
        // Registered as its own type only, not under any interface.
        builder.RegisterType<EventReceiverAdapter>().SingleInstance();

        builder.RegisterType<RalveRiaLoggerManager>().As<IRalveRiaLoggerManager>().SingleInstance();
        builder.RegisterType<RalveRiaQuotaProvider>().As<IQuotaProvider>().SingleInstance();
        
        // Registered without PreserveExistingDefaults, so this relay becomes the default over the
        // null relay from MigrationOnly.
        builder.RegisterType<RalveRiaNetworkChangeRelay>().As<IRalveRiaNetworkChangeRelay>().SingleInstance();
    }

    public class MigrationOnly : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<RalveRiaMigrationManager>().As<IRalveRiaMigrationManager>().SingleInstance();
            builder.RegisterType<RalveRiaJournalInfo>().As<IRalveRiaJournalInfo>().As<EvriLix.Shared.Contracts.V4.IRalveRiaJournalInfo>().SingleInstance();

            builder.RegisterType<RalveRiaTokenSetter>().As<IRalveRiaTokenSetter>().SingleInstance();

            // Do not override the Native "NetworkChangeRelay" if registered.
            builder.RegisterType<NullRalveRiaNetworkChangeRelay>().As<IRalveRiaNetworkChangeRelay>().PreserveExistingDefaults().SingleInstance();
            builder.RegisterType<RalveRiaTokenSynchronizer>().As<IRalveRiaTokenSynchronizer>().SingleInstance();
        }
    }
}
