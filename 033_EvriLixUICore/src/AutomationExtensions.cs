using System.Windows;
using System.Windows.Automation.Peers;

namespace EvriLix.UI.Core.Extensions {
	public static class AutomationExtensions {
		/// <summary>
		/// Raises <see cref="AutomationEvents.LiveRegionChanged"/> on the element's
		/// automation peer so screen readers re-announce its content.
		/// </summary>
		public static void RaiseLiveRegionChanged(this UIElement element) {
			// Skips creating a peer when no automation client listens for live-region events.
			if (!AutomationPeer.ListenerExists(AutomationEvents.LiveRegionChanged)) return;

			// Creates the peer if none exists yet, so the event can be raised before any client
			// has queried the element.
			var peer = UIElementAutomationPeer.FromElement(element)
			        ?? UIElementAutomationPeer.CreatePeerForElement(element);

			peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
		}
	}
}
