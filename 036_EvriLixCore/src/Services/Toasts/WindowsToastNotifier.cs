/*
 * Builds Windows toast notifications from translated strings and shows them through one
 * failure-tolerant path. Each toast carries an "action" argument on its body, and usually a
 * different one on its button. Toast handlers claim a click by matching that value in CanHandle,
 * as NpsToastHandler does for "open_nps_form" and OpenAppToastHandler does for "open". The survey
 * toast has its own tag and is not removed on reboot. Every update and crash toast shares
 * "evrilix_update_tag" and expires on reboot, so a newer one replaces the older one in the
 * notification center.
 */
using System;
using Microsoft.Extensions.Logging;
using Microsoft.Toolkit.Uwp.Notifications;
using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Contracts.Core;
using Windows.UI.Notifications;

namespace EvriLix.Core.Services.Toasts;

internal class WindowsToastNotifier : IWindowsToastNotifier
{
    private readonly ILogger<WindowsToastNotifier> _logger;

    public WindowsToastNotifier(ILogger<WindowsToastNotifier> logger)
    {
        _logger = logger;
    }
    
    /// <summary>
    /// Creating the notifier and showing the toast are guarded separately: if creation fails the
    /// method returns before Show. Either failure is logged as a warning rather than thrown to the
    /// caller.
    /// </summary>
    private void TryShow(ToastNotification notification)
    {
        ToastNotifierCompat notifier;
        try
        {
            notifier = ToastNotificationManagerCompat.CreateToastNotifier();
            // A setting other than Enabled is only logged, and Show is still attempted.
            if (notifier.Setting != NotificationSetting.Enabled)
            {
                _logger.LogInformation("Toast notifier reports non-enabled setting: {Setting}", notifier.Setting);
            }
        }
        catch (Exception e)
        {
            _logger.LogWarning(e, "Failed to create toast notifier; toast suppressed.");
            return;
        }

        try
        {
            notifier.Show(notification);
        }
        catch (Exception e)
        {
            _logger.LogWarning(e, "Failed to show toast notification; toast suppressed.");
        }
    }

    public void ShowNpsToast()
    {
        // The body and the button both carry "open_nps_form", so either click reaches
        // NpsToastHandler.
        var toastContent = new ToastContentBuilder()
            .AddText(Translations.NpsToastTitle)
            .AddText(Translations.NpsToastDescription)
            .AddArgument("action", "open_nps_form")
            .AddButton(new ToastButton()
                .SetContent(Translations.NpsToastButtonLabel)
                .AddArgument("action", "open_nps_form"))
            .GetToastContent().GetXml();

        // ExpiresOnReboot false keeps the survey toast after a restart; the tag is what
        // NpsToastManager removes from history on sign-out.
        var toast = new ToastNotification(toastContent)
        {
            ExpiresOnReboot = false,
            Tag = "evrilix_feedback_tag"
        };

        TryShow(toast);
    }
    
    public void ShowUpdateSuccessToast()
    {
        // There is only a body action and no button, so a click opens the main window through
        // OpenAppToastHandler.
        var toastContent = new ToastContentBuilder()
            .AddText(Translations.UpdateSuccessToastTitle)
            .AddText(Translations.UpdateSuccessToastDescription)
            .AddArgument("action", "open")
            .GetToastContent().GetXml();

        var toast = new ToastNotification(toastContent)
        {
            ExpiresOnReboot = true,
            Tag = "evrilix_update_tag"
        };

        TryShow(toast);
    }

    public void ShowForcedUpdateRequiredToast()
    {
        // The body opens the app, while the button sends "force_update_retry" instead.
        var toastContent = new ToastContentBuilder()
            .AddText(Translations.UpdateRequiredToastTitle)
            .AddText(Translations.UpdateRequiredToastDescription)
            .AddArgument("action", "open")
            .AddButton(new ToastButton()
                .SetContent(Translations.UpdateNowLabel)
                .AddArgument("action", "force_update_retry"))
            .GetToastContent().GetXml();

        var toast = new ToastNotification(toastContent)
        {
            ExpiresOnReboot = true,
            Tag = "evrilix_update_tag"
        };

        TryShow(toast);
    }
    
    public void ShowBackgroundUpdateAppRestartToast()
    {
        // Same layout as the other update toasts; only the text, the button label and the button
        // action differ between these variants.
        var toastContent = new ToastContentBuilder()
            .AddText(Translations.UpdateAppRestartToastTitle)
            .AddText(Translations.UpdateAppRestartToastDescription)
            .AddArgument("action", "open")
            .AddButton(new ToastButton()
                .SetContent(Translations.RestartEvriLixLabel)
                .AddArgument("action", "background_update_restart_app"))
            .GetToastContent().GetXml();

        var toast = new ToastNotification(toastContent)
        {
            ExpiresOnReboot = true,
            Tag = "evrilix_update_tag"
        };

        TryShow(toast);
    }
    
    public void ShowForcedUpdateSystemRebootToast()
    {
        // The forced and background reboot toasts share title and text, and differ only in the
        // button action: "force_update_restart_pc" versus "background_update_restart_pc".
        var toastContent = new ToastContentBuilder()
            .AddText(Translations.UpdateSystemRebootToastTitle)
            .AddText(Translations.UpdateSystemRebootToastDescription)
            .AddArgument("action", "open")
            .AddButton(new ToastButton()
                .SetContent(Translations.RestartDeviceLabel)
                .AddArgument("action", "force_update_restart_pc"))
            .GetToastContent().GetXml();

        var toast = new ToastNotification(toastContent)
        {
            ExpiresOnReboot = true,
            Tag = "evrilix_update_tag"
        };

        TryShow(toast);
    }
    
    public void ShowBackgroundUpdateSystemRebootToast()
    {
        var toastContent = new ToastContentBuilder()
            .AddText(Translations.UpdateSystemRebootToastTitle)
            .AddText(Translations.UpdateSystemRebootToastDescription)
            .AddArgument("action", "open")
            .AddButton(new ToastButton()
                .SetContent(Translations.RestartDeviceLabel)
                .AddArgument("action", "background_update_restart_pc"))
            .GetToastContent().GetXml();

        var toast = new ToastNotification(toastContent)
        {
            ExpiresOnReboot = true,
            Tag = "evrilix_update_tag"
        };

        TryShow(toast);
    }

    public void ShowForcedUpdateAppShutdownToast()
    {
        // Same text as the forced update-required toast; only the button action
        // "force_update_app_shutdown" tells the two apart.
        var toastContent = new ToastContentBuilder()
            .AddText(Translations.UpdateRequiredToastTitle)
            .AddText(Translations.UpdateRequiredToastDescription)
            .AddArgument("action", "open")
            .AddButton(new ToastButton()
                .SetContent(Translations.UpdateNowLabel)
                .AddArgument("action", "force_update_app_shutdown"))
            .GetToastContent().GetXml();

        var toast = new ToastNotification(toastContent)
        {
            ExpiresOnReboot = true,
            Tag = "evrilix_update_tag"
        };

        TryShow(toast);
    }
    
    public void ShowBackgroundUpdateAppShutdownToast()
    {
        // Uses its own title but reuses the update-required description, with
        // "background_update_app_shutdown" on the button.
        var toastContent = new ToastContentBuilder()
            .AddText(Translations.UpdateAppShutdownToastTitle)
            .AddText(Translations.UpdateRequiredToastDescription)
            .AddArgument("action", "open")
            .AddButton(new ToastButton()
                .SetContent(Translations.UpdateNowLabel)
                .AddArgument("action", "background_update_app_shutdown"))
            .GetToastContent().GetXml();

        var toast = new ToastNotification(toastContent)
        {
            ExpiresOnReboot = true,
            Tag = "evrilix_update_tag"
        };

        TryShow(toast);
    }
    
    public void ShowAppCrashed()
    {
        // The first line uses the Header text style, and both the body and the button carry
        // "open". Because it shares the update tag, a crash toast replaces a shown update toast
        // and vice versa.
        var toastContent = new ToastContentBuilder()
            .AddText(Translations.CrashToastHeader, AdaptiveTextStyle.Header)
            .AddText(Translations.CrashToastDescription)
            .AddArgument("action", "open")
            .AddButton(new ToastButton()
                .SetContent(Translations.OpenApp)
                .AddArgument("action", "open"))
            .GetToastContent()
            .GetXml();

        var toast = new ToastNotification(toastContent)
		{
			ExpiresOnReboot = true,
			Tag = "evrilix_update_tag"
		};

        TryShow(toast);
    }
}
