/*
 * Turns a toast request into a native Windows toast. The title and optional description become
 * text lines, activation arguments attach to the toast itself, and each button carries its own
 * label and arguments. The toast gets the caller's tag, group, reboot-expiry flag and optional
 * expiration before going to the sender. RemoveGroup clears a group from history and only logs a
 * warning when that fails.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Toolkit.Uwp.Notifications;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using System;

namespace EvriLix.Core;

/// <summary>
/// Posts a shaped <see cref="ToastRequest"/> as a native Windows toast with the given tag and group.
/// </summary>
internal sealed class WindowsToastPresenter : IToastPresenter
{
    private readonly IWindowsToastSender _toastSender;
    private readonly ILogger<WindowsToastPresenter> _logger;

    public WindowsToastPresenter(IWindowsToastSender toastSender, ILogger<WindowsToastPresenter> logger)
    {
        _toastSender = toastSender;
        _logger = logger;
    }

    public void Show(ToastRequest request, string tag, string group, bool expiresOnReboot, TimeSpan? expiration)
    {
        // The title is always the first text line, and a description, when present, becomes the
        // second.
        var builder = new ToastContentBuilder().AddText(request.Title);

        if (request.Description != null)
        {
            builder.AddText(request.Description);
        }

        foreach (var (key, value) in request.ActivationArgs)
        {
            // These arguments come back to the activation handlers when the toast body is clicked,
            // for example action=open.
            builder.AddArgument(key, value);
        }

        foreach (var button in request.Buttons)
        {
            var toastButton = new ToastButton().SetContent(button.Label);
            foreach (var (key, value) in button.ActivationArgs)
            {
                toastButton.AddArgument(key, value);
            }

            builder.AddButton(toastButton);
        }

        // The tag and group set here are what later toasts replace against and what RemoveGroup
        // matches.
        var toast = new Windows.UI.Notifications.ToastNotification(builder.GetToastContent().GetXml())
        {
            Tag = tag,
            Group = group,
            ExpiresOnReboot = expiresOnReboot
        };

        // Expire the toast, so it doesn't hang around in the Action Center after a timeout
        if (expiration != null)
        {
            // The expiry is local current time plus the span, so a one-hour expiration set at
            // 10:00 expires at 11:00.
            toast.ExpirationTime = DateTimeOffset.Now + expiration.Value;
        }

        _toastSender.Show(toast);
    }

    public void RemoveGroup(string group)
    {
        try
        {
            ToastNotificationManagerCompat.History.RemoveGroup(group);
        }
        catch (System.Exception e)
        {
            // The failure is logged and swallowed, so clearing a category still completes when
            // history access throws.
            _logger.LogWarning(e, "Failed to remove toast group {Group} from Action Center.", group);
        }
    }
}
