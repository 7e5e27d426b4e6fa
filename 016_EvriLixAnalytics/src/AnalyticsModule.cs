using Autofac;
using EvriLix.Analytics.Interfaces;
using EvriLix.Analytics.Interfaces.AnalyticsUtility;
using EvriLix.Analytics.LibMoose;
using EvriLix.Analytics.Services.AnalyticsUtility;
using EvriLix.Api;
using EvriLix.Api.Interface;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Moose;
using EvriLix.Shared.Contracts;

namespace EvriLix.Analytics
{
    public class AnalyticsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Each service is one instance per container, so any state it holds is shared by every
            // consumer.
            builder.RegisterType<AnalyticsService>().As<IAnalyticsService>().SingleInstance();
            builder.RegisterType<AnalyticsApiService>().As<IAnalyticsApiService>().SingleInstance();
            builder.RegisterType<AnalyticsClientIdGenerator>().As<IAnalyticsClientIdGenerator>().SingleInstance();
            builder.RegisterType<AnalyticsUserPropertiesProvider>().As<IAnalyticsUserPropertiesProvider>().SingleInstance();

            // The opt-in events that AnalyticsTriggers and IterableAnalyticsTriggers fire (the tray enables both); the
            // manager also clears its app id on sign-out.
            builder.RegisterType<AnalyticsManager>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AnalyticsDataGenerator>().As<IAnalyticsDataGenerator>().SingleInstance();
            builder.RegisterType<AnalyticsClient>().As<IAnalyticsClient>().SingleInstance();
            builder.RegisterType<IterableAnalyticsManager>().As<IIterableAnalyticsManager>().SingleInstance();

            // The Moose library, which the tray loads at its start and unloads at its exit.
            builder.RegisterType<MooseAnalyticsManager>().As<IMooseAnalyticsManager>().SingleInstance();
            builder.RegisterType<MooseWorkerInitializer>().As<IMooseWorkerInitializer>().SingleInstance();
            builder.RegisterType<MooseAppInitializer>().As<IMooseAppInitializer>().SingleInstance();
        }

        /// <summary>
        /// V3, V4 and Migration inherit Load unchanged, so each registers exactly these
        /// services.
        /// </summary>
        public class V3 : AnalyticsModule
        {
        }

        public class V4 : AnalyticsModule
        {
        }

        public class Migration : AnalyticsModule
        {
        }
    }
}
