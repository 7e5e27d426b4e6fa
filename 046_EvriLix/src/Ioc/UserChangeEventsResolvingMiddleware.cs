/*
 * Registers activated instances with the user-changed events sink. Instances that implement
 * IListenUserChanged, IListenUserUpdated or both are added as listeners, and for each interface
 * matched, a removal call is put with the lifetime scope's disposer. The sink is only resolved
 * once such a listener appears.
 */
using System.Runtime.CompilerServices;
using Autofac;
using Autofac.Core.Resolving.Pipeline;
using EvriLix.Core.UserSession;
using EvriLix.Ioc.Utils;

namespace EvriLix.Ioc
{
    public class UserChangeEventsResolvingMiddleware : BaseResolveMiddleware
    {
        /// <summary>
        /// Resolved on first need and reused; it is never resolved for components that implement
        /// neither listener interface.
        /// </summary>
        private UserChangedEventsSink _userChangedEventsSink;

        protected override void Resolve(
            ResolveRequestContext context,
            ILifetimeScope scope
        )
        {
            // Both checks always run, so an instance implementing both interfaces is added twice,
            // once as each kind of listener, and gets two removal entries.
            ResolveChangeListener(context, scope);
            ResolveUpdateListener(context, scope);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ResolveChangeListener(ResolveRequestContext context, ILifetimeScope scope)
        {
            // The type test comes first, so the sink is not resolved for instances that are not
            // change listeners.
            if (!(context.Instance is IListenUserChanged changeListener) || !ResolveSink(context))
            {
                return;
            }

            _userChangedEventsSink.AddListener(changeListener);

            // Removes the listener when the scope's disposer disposes this action, so the sink
            // stops calling an instance whose scope has ended.
            var listener = new DisposableAction(() => _userChangedEventsSink.RemoveListener(changeListener));
            scope.Disposer.AddInstanceForDisposal(listener);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ResolveUpdateListener(ResolveRequestContext context, ILifetimeScope scope)
        {
            if (!(context.Instance is IListenUserUpdated updateListener) || !ResolveSink(context))
            {
                return;
            }

            _userChangedEventsSink.AddListener(updateListener);

            // Same disposal link as the change listener, kept separate so each registration is
            // removed on its own.
            var listener = new DisposableAction(() => _userChangedEventsSink.RemoveListener(updateListener));
            scope.Disposer.AddInstanceForDisposal(listener);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool ResolveSink(ResolveRequestContext context)
        {
            // The null check keeps a second resolve from replacing a sink that is already cached.
            if (_userChangedEventsSink == null)
            {
                _userChangedEventsSink = context.Resolve<UserChangedEventsSink>();
            }

            return _userChangedEventsSink != null;
        }
    }
}
