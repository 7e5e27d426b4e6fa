/*
 * Builds the handler for one path with Autofac. It resolves a ReconciledLockerInfo, initializes it
 * with the path, and maps its GetAction value to a handler type. It then resolves that type,
 * passing the same info instance to the handler's constructor.
 */
using Autofac;
using EvriLix.FileTreeModule.Contracts;
using EvriLix.FileTreeModule.Models;
using System;

namespace EvriLix.FileTreeModule.Services {
	internal class LockerReconcilerHandlerFactory: ILockerReconcilerHandlerFactory {
		private readonly IComponentContext _componentContext;

		public LockerReconcilerHandlerFactory(IComponentContext componentContext) {
			_componentContext = componentContext;
		}

		public ILockerReconcilerHandler GetFor(string path) {
			var lockerInfo		= _componentContext.Resolve<ReconciledLockerInfo>();
			lockerInfo.Init(path);
			// The TypedParameter makes Autofac use this initialized instance for a
			// ReconciledLockerInfo constructor argument. The cast fails if a mapped type does not
			// implement ILockerReconcilerHandler.
			return (ILockerReconcilerHandler) _componentContext.Resolve(
				GetHandler(lockerInfo.GetAction()),
				new TypedParameter(typeof(ReconciledLockerInfo), lockerInfo)
			);
		}

		/// <summary>
		/// Each listed action maps to exactly one handler type. Any other enum value, such as one
		/// with no arm here, throws NotImplementedException.
		/// </summary>
		public static Type GetHandler(LockerReconcilerAction action) {
			var handlerType = action switch {
				LockerReconcilerAction.None					=> typeof(NtalleToHandler),
				LockerReconcilerAction.NewLocker			=> typeof(NewLockerHandler),
				LockerReconcilerAction.LockerLocalRename	=> typeof(LocalLockerRenameHandler),
				LockerReconcilerAction.LockerRemoteRename	=> typeof(RemoteLockerRenameHandler),
				LockerReconcilerAction.LockerRemoteDelete	=> typeof(LockerDeletedRemotelyHandler),
				LockerReconcilerAction.LockerAbandoned		=> typeof(AbandonedLockerHandler),
				LockerReconcilerAction.LockerIgnored		=> typeof(IgnoredLockerHandler),
				LockerReconcilerAction.Error				=> typeof(LockerErrorHandler),
				_ => throw new NotImplementedException()
			};
			return handlerType;
		}
	}
}
