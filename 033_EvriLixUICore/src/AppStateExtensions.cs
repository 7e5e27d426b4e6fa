/*
 * Maps each sync state to the status label and tray icon bytes shown for it, both read from the
 * resource classes. The two mappings group states differently: Synced and AppSynced share the
 * up-to-date label but get different icons. States not listed fall back to an empty label or the
 * plain tray icon.
 */
using EvriLix.Resources;
using EvriLix.Shared.Data;

namespace EvriLix.UI.Core.Extensions {
	public static class AppStateExtensions {
		public static string ToDescription(this AppState appState) {
			switch (appState) {
				case AppState.AppSynced:
				case AppState.Synced:
				case AppState.DownwardSyncSuspended:
					return Translations.UpToDateLabel;
				case AppState.Offline:
					return Translations.OfflineLabel;
				case AppState.SyncError:
				case AppState.BackupError:
					return Translations.ErrorLabel;
				case AppState.SyncInProgress:
					return Translations.SyncingLabel;
				case AppState.Paused:
					return Translations.PausedLabel;
			}

			// Any state not named above gets no label text.
			return string.Empty;
		}

		public static byte[] ToTrayIcon(this AppState appState) {
			switch (appState) {
				case AppState.Synced:
					return Images.tray_icon_synced;
				case AppState.AppSynced:
				case AppState.DownwardSyncSuspended:
					return Images.tray_icon;
				case AppState.Offline:
					return Images.tray_icon_other;
				case AppState.SyncError:
				case AppState.BackupError:
					return Images.tray_icon_error;
				case AppState.SyncInProgress:
					return Images.tray_icon_other;
				case AppState.Paused:
					return Images.tray_icon_other;
			}

			return Images.tray_icon;
		}
	}
}
