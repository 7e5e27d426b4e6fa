/*
 * Turns an UnauthenticatedMessage from the event aggregator into the Unauthenticated event,
 * handing subscribers a new User whose IsAuthenticated is false.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.UserSession;
using EvriLix.Data.Client.Messages;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Services.Authentication {
	[AppScope(scope: Scope.ApplicationComposition, onAction: AppUsing.Icon)]
	public class UserAuthenticator : IUserAuthenticator,
		IHandle<UnauthenticatedMessage> {
		public event EventHandler<UserEventArgs> Unauthenticated;

		private void OnUserUnauthenticated() {
			// The null-conditional invoke skips raising the event when no handler is attached, and
			// a fresh User is built on each call.
			Unauthenticated?.Invoke(this, new UserEventArgs(new User {
				IsAuthenticated = false,
			}));
		}

		public Task HandleAsync(UnauthenticatedMessage message, CancellationToken cancellationToken) {
			OnUserUnauthenticated();

			return Task.CompletedTask;
		}
	}
}
