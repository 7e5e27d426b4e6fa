/*
 * Carries a filter predicate over IToastNotification values; it is set once, since its setter is
 * private.
 */
namespace EvriLix.Data.Client.Messages
{
    using System;

    using Contracts.ToastNotifications;

    public class RemoveToastNotificationsMessage
    {
        public Func<IToastNotification, bool> Predicate { get; private set; }

        public RemoveToastNotificationsMessage(Func<IToastNotification, bool> predicate)
        {
            this.Predicate = predicate;
        }
    }
}
