/*
 * Keeps received notifications: exposes the List itself, adds an entry, and looks one up by its
 * message id.
 */
using EvriLix.Infrastructure.NotificationCenter.Models;
using System.Collections.Generic;

namespace EvriLix.Infrastructure.NotificationCenter.Contracts
{
    public interface INotificationCenterHistory
    {
        public List<NotificationCenterHistoryItem> History { get; }

        public void AddNewNotification(NotificationCenterHistoryItem historyItem);

        public NotificationCenterHistoryItem GetNotificationFromHistory(string messageId);
    }
}
