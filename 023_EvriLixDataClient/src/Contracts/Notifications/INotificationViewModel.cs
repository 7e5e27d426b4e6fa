/*
 * Read-only view of one notification: the underlying ShareNotificationData plus display text, time
 * stamp, icon, type and seen flag.
 */
using System;
using System.Windows.Media;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;

namespace EvriLix.Data.Client.Contracts.Notifications;

public interface INotificationViewModel
{
    ShareNotificationData Notification { get; }

    string Header { get; }

    string Body { get; }

    DateTime TimeStamp { get; }

    ImageSource Icon { get; }

    NotificationType Type { get; }

    bool IsSeen { get; }
}
