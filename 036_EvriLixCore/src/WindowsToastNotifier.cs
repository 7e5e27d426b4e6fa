/*
 * Builds the app's Windows toast notifications from translated texts and hands each one to the
 * injected sender. Every toast carries an "action" argument on its body, and most add a button
 * with its own action. When a toast is activated, the toast manager routes that action value to a
 * matching handler. Update and crash toasts share one tag and expire on reboot, so a newer one
 * replaces the older and the manager clears them at start. The survey toast uses a separate
 * feedback tag and is kept across reboots.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using Windows.UI.Notifications;
using ToastContentBuilder = Microsoft.Toolkit.Uwp.Notifications.ToastContentBuilder;
using EvriLix.Shared.Contracts;

namespace EvriLix.Core;

internal class WindowsToastNotifier(IWindowsToastSender toastSender) : IWindowsToastNotifier
{
	/// <summary>
	/// Adds no handling of its own. WindowsToastSender catches and logs creation and show failures,
	/// so callers of the Show methods don't see them.
	/// </summary>
	private void TryShow(ToastNotification notification)
	{
		toastSender.Show(notification);
	}

	#region IWindowsToastNotifier

	public void ShowUpdateSuccessToast()
	{
		// Clicking the body only opens the app; this toast has no button.
		ToastNotification toast = new ToastNotification(new ToastContentBuilder()
			.AddText(Resources.Translations.UpdateSuccessToastTitle)
			.AddText(Resources.Translations.UpdateSuccessToastDescription)
			.AddArgument("action", "open")
			.GetToastContent()
			.GetXml())
		{
			ExpiresOnReboot = true,
			Tag = "evrilix_update_tag"
		};

		this.TryShow(toast);
	}

	public void ShowForcedUpdateRequiredToast()
	{
		// The button's "force_update_retry" differs from the body's "open", so a handler can tell
		// a retry request from a plain click on the toast.
		ToastNotification toast = new ToastNotification(new ToastContentBuilder()
			.AddText(Resources.Translations.UpdateRequiredToastTitle)
			.AddText(Resources.Translations.UpdateRequiredToastDescription)
			.AddArgument("action", "open")
			.AddButton(new ToastButton()
				.SetContent(Resources.Translations.UpdateNowLabel)
				.AddArgument("action", "force_update_retry"))
			.GetToastContent()
			.GetXml())
		{
			ExpiresOnReboot = true,
			Tag = "evrilix_update_tag"
		};

		this.TryShow(toast);
	}

	public void ShowBackgroundUpdateAppRestartToast()
	{
		// The button asks to restart only the app, with "background_update_restart_app", as
		// opposed to the device-reboot toasts below.
		ToastNotification toast = new ToastNotification(new ToastContentBuilder()
			.AddText(Resources.Translations.UpdateAppRestartToastTitle)
			.AddText(Resources.Translations.UpdateAppRestartToastDescription)
			.AddArgument("action", "open")
			.AddButton(new ToastButton()
				.SetContent(Resources.Translations.RestartEvriLixLabel)
				.AddArgument("action", "background_update_restart_app"))
			.GetToastContent()
			.GetXml())
		{
			ExpiresOnReboot = true,
			Tag = "evrilix_update_tag"
		};

		this.TryShow(toast);
	}

	public void ShowForcedUpdateSystemRebootToast()
	{
		// Same texts and button label as ShowBackgroundUpdateSystemRebootToast. Only the button
		// action, "force_update_restart_pc", differs, which is how a handler tells the forced path
		// from the background one.
		ToastNotification toast = new ToastNotification(new ToastContentBuilder()
			.AddText(Resources.Translations.UpdateSystemRebootToastTitle)
			.AddText(Resources.Translations.UpdateSystemRebootToastDescription)
			.AddArgument("action", "open")
			.AddButton(new ToastButton()
				.SetContent(Resources.Translations.RestartDeviceLabel)
				.AddArgument("action", "force_update_restart_pc"))
			.GetToastContent()
			.GetXml())
		{
			ExpiresOnReboot = true,
			Tag = "evrilix_update_tag"
		};

		this.TryShow(toast);
	}

	public void ShowBackgroundUpdateSystemRebootToast()
	{
		ToastNotification toast = new ToastNotification(new ToastContentBuilder()
			.AddText(Resources.Translations.UpdateSystemRebootToastTitle)
			.AddText(Resources.Translations.UpdateSystemRebootToastDescription)
			.AddArgument("action", "open")
			.AddButton(new ToastButton()
				.SetContent(Resources.Translations.RestartDeviceLabel)
				.AddArgument("action", "background_update_restart_pc"))
			.GetToastContent()
			.GetXml())
		{
			ExpiresOnReboot = true,
			Tag = "evrilix_update_tag"
		};

		this.TryShow(toast);
	}

	public void ShowForcedUpdateAppShutdownToast()
	{
		// Reuses the required-update title and description of ShowForcedUpdateRequiredToast. Only
		// the button action "force_update_app_shutdown" separates the two.
		ToastNotification toast = new ToastNotification(new ToastContentBuilder()
			.AddText(Resources.Translations.UpdateRequiredToastTitle)
			.AddText(Resources.Translations.UpdateRequiredToastDescription)
			.AddArgument("action", "open")
			.AddButton(new ToastButton()
				.SetContent(Resources.Translations.UpdateNowLabel)
				.AddArgument("action", "force_update_app_shutdown"))
			.GetToastContent()
			.GetXml())
		{
			ExpiresOnReboot = true,
			Tag = "evrilix_update_tag"
		};

		this.TryShow(toast);
	}

	public void ShowBackgroundUpdateAppShutdownToast()
	{
		// Pairs the shutdown-specific title with the required-update description.
		ToastNotification toast = new ToastNotification(new ToastContentBuilder()
			.AddText(Resources.Translations.UpdateAppShutdownToastTitle)
			.AddText(Resources.Translations.UpdateRequiredToastDescription)
			.AddArgument("action", "open")
			.AddButton(new ToastButton()
				.SetContent(Resources.Translations.UpdateNowLabel)
				.AddArgument("action", "background_update_app_shutdown"))
			.GetToastContent()
			.GetXml())
		{
			ExpiresOnReboot = true,
			Tag = "evrilix_update_tag"
		};

		this.TryShow(toast);
	}

	/// <summary>
	/// The body and the button send the same action, so either one opens the survey form.
	/// </summary>
	public void ShowNpsToast()
	{
		ToastNotification toast = new ToastNotification(new ToastContentBuilder()
			.AddText(Resources.Translations.NpsToastTitle)
			.AddText(Resources.Translations.NpsToastDescription)
			.AddArgument("action", "open_nps_form")
			.AddButton(new ToastButton()
				.SetContent(Resources.Translations.NpsToastButtonLabel)
				.AddArgument("action", "open_nps_form"))
			.GetToastContent()
			.GetXml())
		{
			// Not expiring on reboot keeps the survey prompt in the notification history after a
			// restart. Its own tag keeps it from replacing, or being replaced by, the
			// update-tagged toasts.
			ExpiresOnReboot = false,
			Tag = WindowsToastConstants.FEEDBACK_TAG
		};

		this.TryShow(toast);
	}

	public void ShowAppCrashed()
	{
		// Both crash kinds share one layout, and only the header and description texts differ.
		this.ShowRestartedAfterCrash(Resources.Translations.CrashToastHeader, Resources.Translations.CrashToastDescription);
	}

	public void ShowAppOutOfMemory()
	{
		this.ShowRestartedAfterCrash(Resources.Translations.OutOfMemoryToastHeader, Resources.Translations.OutOfMemoryToastDescription);
	}

	private void ShowRestartedAfterCrash(string header, string description)
	{
		// Header style sets the first line apart. Both the body and the button send "open", so
		// either simply brings up the app.
		ToastNotification toast = new ToastNotification(new ToastContentBuilder()
			.AddText(header, AdaptiveTextStyle.Header)
			.AddText(description)
			.AddArgument("action", "open")
			.AddButton(new ToastButton()
				.SetContent(Resources.Translations.OpenApp)
				.AddArgument("action", "open"))
			.GetToastContent()
			.GetXml())
		{
			// Carrying the update tag means a crash toast replaces any pending update toast, and
			// the manager removes it at its next initialization.
			ExpiresOnReboot = true,
			Tag = "evrilix_update_tag"
		};

		this.TryShow(toast);
	}

	#endregion IWindowsToastNotifier
}
