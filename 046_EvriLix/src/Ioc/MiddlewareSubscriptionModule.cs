/*
 * Autofac module that adds a new T middleware to each component's resolve pipeline. Each
 * registration's pipeline gets its own instance, so middleware fields such as a cached aggregator
 * or sink are kept per registration.
 */
using Autofac;
using Autofac.Core;
using Autofac.Core.Registration;
using Autofac.Core.Resolving.Pipeline;

namespace EvriLix.Ioc
{
    public sealed class MiddlewareSubscriptionModule<T> : Module where T : IResolveMiddleware, new()
    {
        /// <summary>
        /// Runs for each registration in the container, so no component is left out.
        /// </summary>
        protected override void AttachToComponentRegistration(
            IComponentRegistryBuilder componentRegistry,
            IComponentRegistration registration
        ) => registration.PipelineBuilding += OnPipelineBuilding;

        private void OnPipelineBuilding(object sender, IResolvePipelineBuilder pipeline)
        {
            // A new middleware is created each time a pipeline is built, so no instance is shared
            // between registrations.
            pipeline.Use(new T());
        }
    }
}
