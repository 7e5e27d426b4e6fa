/*
 * Shared state for toast view models: text, result type, timeout settings and flags, plus a close
 * event that listeners use to drop the toast.
 */
using System;
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts.ToastNotifications;
using EvriLix.Data.Client.Enums;

namespace EvriLix.ToastNotifications.ViewModels
{
    public abstract class ToastNotificationViewModelBase : Screen, IToastNotification
    {
        public event EventHandler<IToastNotification> NotificationCloseFired;

        public ToastNotificationResult NotificationType { get; protected set; }
        public string NotificationText { get; protected set; }
        public bool IsTimeoutEnabled { get; set; }
        public int TimeOutInSeconds { get; set; }
        public bool IsSticky { get; protected set; }
        public Guid LockerId { get; protected set; }
        public string NotificationSubHeader { get; set; }
        /// <summary>
        /// Only the locker-id factory can turn this off.
        /// </summary>
        public bool WithCloseButton { get; protected set; } = true;

        public void Close()
        {
            // Passes itself as both sender and argument; with no subscriber, Close does nothing.
            NotificationCloseFired?.Invoke(this, this);
        }
    }
}
