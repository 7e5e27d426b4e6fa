/*
 * Toast contract whose close event carries an IToastNotification. It exposes result type, text,
 * stickiness and locker id, and its timeout flag and seconds stay settable.
 */
namespace EvriLix.Data.Client.Contracts.ToastNotifications
{
    using System;

    using EvriLix.Data.Client.Enums;

    public interface IToastNotification
    {
        event EventHandler<IToastNotification> NotificationCloseFired;

        ToastNotificationResult NotificationType { get; }

        string NotificationText { get; }

        bool IsSticky { get; }

        bool IsTimeoutEnabled { get; set; }

        int TimeOutInSeconds { get; set; }

        Guid LockerId { get; }

        void Close();
    }
}
