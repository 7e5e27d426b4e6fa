/*
 * Base class for Autofac middleware that runs at the activation phase. Each subclass gets the new
 * instance and its lifetime scope after the rest of the pipeline has built the instance.
 */
using System;
using Autofac;
using Autofac.Core.Resolving.Pipeline;

namespace EvriLix.Ioc
{
    public abstract class BaseResolveMiddleware : IResolveMiddleware
    {
        private ILifetimeScope _scope;

        /// <inheritdoc />
        public PipelinePhase Phase { get; } = PipelinePhase.Activation;

        /// <inheritdoc />
        public void Execute(ResolveRequestContext context, Action<ResolveRequestContext> next)
        {
            // The rest of the pipeline runs first, so context.Instance already exists when Resolve
            // is called.
            next(context);
            if (context == null)
            {
                return;
            }

            // The scope is fetched again on every resolve, so the field only holds the latest one.
            _scope = context.Resolve<ILifetimeScope>();
            Resolve(context, _scope);
        }

        protected abstract void Resolve(ResolveRequestContext context, ILifetimeScope scope);
    }
}
