/*
 * Holds a bindable collection of toast notifications, and starts the pending-notification timer or
 * disables the toast timer.
 */
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts.ToastNotifications;

namespace EvriLix.ToastNotifications.Interfaces;

public interface IToastNotificationService
{
  BindableCollection<IToastNotification> Notifications { get; }

  void StartPendingNotificationTimer();

  void DisableToastTimer();
}
