/*
 * Adapts an Autofac component context to IServiceProvider for MediatR. Unlike the usual GetService
 * contract, Resolve throws for an unregistered type instead of returning null.
 */
using Autofac;
using System;

namespace EvriLix.Infrastructure.MediatorConfig
{
    public class MediatorServiceProvider : IServiceProvider
    {
        private readonly IComponentContext _componentContext;

        public MediatorServiceProvider(IComponentContext componentContext)
        {
            _componentContext = componentContext;
        }

        public object GetService(Type serviceType)
        {
            return _componentContext.Resolve(serviceType);
        }
    }
}
