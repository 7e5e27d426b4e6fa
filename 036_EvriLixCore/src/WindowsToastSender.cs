using Microsoft.Toolkit.Uwp.Notifications;
using Windows.UI.Notifications;
using Microsoft.Extensions.Logging;

namespace EvriLix.Core;

internal sealed class WindowsToastSender(ILogger<WindowsToastSender> logger) : IWindowsToastSender
{
	/// <summary>
	/// Never throws: failing to create the notifier or to show the toast is logged as a warning and
	/// the toast is dropped.
	/// </summary>
	public void Show(ToastNotification notification)
	{
		ToastNotifierCompat notifier;

		try
		{
			notifier = ToastNotificationManagerCompat.CreateToastNotifier();

			// Windows reports per-app availability as a NotificationSetting enum
			// (Enabled / DisabledForApplication / DisabledForUser / DisabledByGroupPolicy
			// / DisabledByNotificationSizeLimit). A non-enabled value is only logged;
			// showing is still attempted and a failure is caught below.
			if (notifier.Setting != 0)
			{
				logger.LogInformation("Toast notifier reports non-enabled setting: {Setting}", notifier.Setting);
			}
		}
		catch (System.Exception ex)
		{
			logger.LogWarning(ex, "Failed to create toast notifier; toast suppressed.");
			return;
		}

		try
		{
			notifier.Show(notification);
		}
		catch (System.Exception ex)
		{
			logger.LogWarning(ex, "Failed to show toast notification; toast suppressed.");
		}
	}
}
