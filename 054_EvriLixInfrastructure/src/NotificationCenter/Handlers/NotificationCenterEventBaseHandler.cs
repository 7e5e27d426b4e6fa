/*
 * Common base for notification center event handlers; each ProcessEvent call handles one event
 * with the client, the current user and the event data.
 */
using EvriLix.Core.UserSession;
using EvriLix.Infrastructure.NotificationCenter.Contracts;
using EvriLix.Infrastructure.NotificationCenter.Models;

namespace EvriLix.Infrastructure.NotificationCenter.Handlers {
	public abstract class NotificationCenterEventBaseHandler : INotificationCenterEventHandler {
		public abstract void ProcessEvent(NotificationCenterClient client, CurrentUser currentUser, Event eventData);
	}
}
