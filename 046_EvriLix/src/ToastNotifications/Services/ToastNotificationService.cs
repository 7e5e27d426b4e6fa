/*
 * Keeps toast notifications in a bindable collection for the UI, building them from several
 * message types received through the event aggregator. A notification leaves the list when it
 * raises its close event, or when its dispatcher timer fires if its timeout is enabled. Timers
 * start only after StartPendingNotificationTimer; notifications added before that call wait in the
 * list until it creates their timers. Logout clears the list, and a removal message deletes the
 * entries matching its predicate.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Caliburn.Micro;
using EvriLix.Core.Extensions;
using EvriLix.Data.Client.Contracts.ToastNotifications;
using EvriLix.Data.Client.Messages;
using EvriLix.SystemBase.Utils;
using EvriLix.ToastNotifications.Interfaces;
using EvriLix.ToastNotifications.ViewModels;

namespace EvriLix.ToastNotifications.Services
{
    [AppScope(Scope.Gui, true, AppUsing.All)]
    public class ToastNotificationService : IToastNotificationService, IHandle<ToastNotificationMessage>,
        IHandle<BasicToastNotificationMessage>, IHandle<ActionToastNotificationMessage>, IHandle<LogoutRequestedMessage>,
        IHandle<RemoveToastNotificationsMessage>, IHandle<ToastNotificationWithLockerIdMessage>
    {
        /// <summary>
        /// False until StartPendingNotificationTimer runs; while false, new notifications get no
        /// timer even if their timeout is enabled.
        /// </summary>
        private bool _timerCanBeActivated;

        public void StartPendingNotificationTimer()
        {
            _timerCanBeActivated = true;
            // Starts a timer for each listed notification whose timeout is enabled.
            Notifications.Where(n => n.IsTimeoutEnabled)
                .ForEach(SetupNotificationTimeout);
        }

        public void DisableToastTimer()
        {
            // Affects only notifications added later; timers already running still remove theirs.
            _timerCanBeActivated = false;
        }

        private void AddNotification(IToastNotification notification)
        {
            // A notification whose text matches a listed one is still added, but it is forced to
            // time out after 1 second so duplicates vanish quickly once timers are active.
            if (Notifications.Any(x => x.NotificationText == notification.NotificationText))
            {
                notification.TimeOutInSeconds = 1;
                notification.IsTimeoutEnabled = true;
            }

            Notifications.Add(notification);
            // Lets Close on the notification remove it; RemoveNotificationOnClose unsubscribes so
            // the handler is not kept.
            notification.NotificationCloseFired += RemoveNotificationOnClose;

            if (notification.IsTimeoutEnabled && _timerCanBeActivated)
            {
                SetupNotificationTimeout(notification);
            }
        }

        private void RemoveNotificationOnClose(object sender, IToastNotification notification)
        {
            notification.NotificationCloseFired -= RemoveNotificationOnClose;
            Notifications.Remove(notification);
        }

        /// <summary>
        /// Each notification gets its own timer. The local handler captures both timer and
        /// notification, and on the first tick it stops the timer and detaches itself before
        /// removing. Example: TimeOutInSeconds 10 removes the toast about ten seconds after Start.
        /// </summary>
        private void SetupNotificationTimeout(IToastNotification notification)
        {
            var timer = new DispatcherTimer {Interval = TimeSpan.FromSeconds(notification.TimeOutInSeconds)};

            void TimerOnTick(object o, EventArgs e)
            {
                timer.Stop();
                timer.Tick -= TimerOnTick;
                Notifications.Remove(notification);
            }

            timer.Tick += TimerOnTick;
            timer.Start();
        }
        
        public Task HandleAsync(ToastNotificationMessage message, CancellationToken cancellationToken)
        {
            AddNotification(message.ToastNotificationInstance);
            return Task.CompletedTask;
        }

        public Task HandleAsync(BasicToastNotificationMessage message, CancellationToken cancellationToken)
        {
            AddNotification(BasicToastNotificationViewModel.GetBasicToastNotification(message));
            return Task.CompletedTask;
        }

        public Task HandleAsync(ActionToastNotificationMessage message, CancellationToken cancellationToken)
        {
            AddNotification(ActionToastViewModel.GetActionToastNotification(message));
            return Task.CompletedTask;
        }

        public Task HandleAsync(LogoutRequestedMessage message, CancellationToken cancellationToken)
        {
            Notifications?.Clear();
            return Task.CompletedTask;
        }
        
        public Task HandleAsync(RemoveToastNotificationsMessage message, CancellationToken cancellationToken)
        {
            // Removes every listed notification for which the message's predicate returns true.
            Notifications.RemoveAll(message.Predicate);
            return Task.CompletedTask;
        }

        public Task HandleAsync(ToastNotificationWithLockerIdMessage withLockerIdMessage, CancellationToken cancellationToken)
        {
            AddNotification(BasicToastNotificationViewModel.GetBasicToastNotification(withLockerIdMessage));
            return Task.CompletedTask;
        }

        public BindableCollection<IToastNotification> Notifications { get; } =
            new BindableCollection<IToastNotification>();
    }
}
