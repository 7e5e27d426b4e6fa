/*
 * Asks the client to sync cloud files when the event's LockerId matches one of the user's recent
 * entries, and otherwise does nothing.
 */
using System.Linq;
using EvriLix.Core.UserSession;
using EvriLix.Infrastructure.NotificationCenter.Models;

namespace EvriLix.Infrastructure.NotificationCenter.Handlers {
	public class SyncCloudFilesNotificationHandler : NotificationCenterEventBaseHandler {
		public override void ProcessEvent(NotificationCenterClient client, CurrentUser currentUser, Event eventData) {
			// A missing user, settings object or recents list yields null, so the event is
			// ignored.
			var recent = currentUser?.Settings?.Recents?.FirstOrDefault(r => r.LockerId.Equals(eventData.Attributes.LockerId));
			if (recent is not null) {
				client.OnCloudFilesSyncEventReceived(recent);
			}
		}
	}
}
