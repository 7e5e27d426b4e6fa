using Autofac;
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
        }

        /// <summary>
        /// V3, V4 and Migration inherit Load unchanged, so each registers exactly these four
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
