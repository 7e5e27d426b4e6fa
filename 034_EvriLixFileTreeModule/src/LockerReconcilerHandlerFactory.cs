/*
 * Builds the reconciliation handler for one path. It resolves a new ReconciledLockerInfo,
 * initializes it with the path, maps its action to a handler type, and resolves that type from the
 * container. The same info instance is passed to the handler as a typed parameter.
 */
using Autofac;
using EvriLix.Shared.Contracts;

namespace EvriLix.FileTreeModule;

internal class LockerReconcilerHandlerFactory(IComponentContext componentContext) : ILockerReconcilerHandlerFactory
    {
        public ILockerReconcilerHandler GetFor(string path)
        {
            var info = componentContext.Resolve<ReconciledLockerInfo>();
            info.Init(path);

            var handlerType = GetHandler(info.GetAction());
            // The TypedParameter makes the container reuse this initialized info instead of
            // resolving a new, uninitialized one.
            return (ILockerReconcilerHandler)componentContext.Resolve(handlerType, new TypedParameter(typeof(ReconciledLockerInfo), info));
        }

        static public Type GetHandler(LockerReconcilerAction action)
        {
            // An action missing from this switch throws ArgumentOutOfRangeException.
            return action switch
            {
                LockerReconcilerAction.None => typeof(NtalleToHandler),
                LockerReconcilerAction.NewLocker => typeof(NewLockerHandler),
                LockerReconcilerAction.LockerLocalRename => typeof(LocalLockerRenameHandler),
                LockerReconcilerAction.LockerRemoteRename => typeof(RemoteLockerRenameHandler),
                LockerReconcilerAction.LockerRemoteDelete => typeof(LockerDeletedRemotelyHandler),
                LockerReconcilerAction.LockerAbandoned => typeof(AbandonedLockerHandler),
                LockerReconcilerAction.LockerIgnored => typeof(IgnoredLockerHandler),
                LockerReconcilerAction.Error => typeof(LockerErrorHandler),
                _ => throw new ArgumentOutOfRangeException(nameof(action), action, null)
            };
        }
    }
