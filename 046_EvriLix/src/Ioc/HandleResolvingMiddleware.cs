/*
 * Subscribes every activated instance that implements some IHandle<T> to the Caliburn event
 * aggregator. It ties the unsubscribe call to the lifetime scope's disposer, so the subscription
 * is dropped along with the scope.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Autofac;
using Autofac.Core.Resolving.Pipeline;
using Caliburn.Micro;
using EvriLix.Ioc.Utils;

namespace EvriLix.Ioc
{
    public class HandleResolvingMiddleware : BaseResolveMiddleware
    {
        /// <summary>
        /// Resolved on first use and then reused for every later activation that passes through
        /// this middleware instance.
        /// </summary>
        private IEventAggregator _aggregator;
        
        protected override void Resolve(ResolveRequestContext context, ILifetimeScope scope)
        {
            // The type check comes first, so the aggregator is only resolved once a handler is
            // actually activated.
            if (!IsIHandle(context.Instance) || !ResolveAggregator(context))
            {
                return;
            }

            _aggregator.SubscribeOnPublishedThread(context.Instance);

            var listener = new DisposableAction(() => _aggregator.Unsubscribe(context.Instance));
            // The scope's disposer disposes this action along with the scope; the action holds the
            // call that unsubscribes the instance.
            scope.Disposer.AddInstanceForDisposal(listener);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool ResolveAggregator(ResolveRequestContext context)
        {
            if (_aggregator == null)
            {
                _aggregator = context.Resolve<IEventAggregator>();
            }

            return _aggregator != null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool IsIHandle(object instance)
        {
            // Matches closed generic interfaces; for example, IHandle<string> has the definition
            // IHandle<>, so any class implementing it passes.
            bool ImplementsInterface(Type i) => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IHandle<>);
            return instance.GetType().GetInterfaces().Any(ImplementsInterface);
        }
    }
}
