/*
 * Mediator notification carrying a legacy locker to migrate and a callback that takes a
 * Result<Locker> for the outcome.
 */
using System;
using EvriLix.Core.Functional;
using EvriLix.Data.Lockers;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events
{
    public class QueueMigrateLegacyLocker : MediatorNotification
    {
        public Locker Locker { get; set; }

        /// <summary>
        /// Nothing here invokes or null-checks it.
        /// </summary>
        public Action<Result<Locker>> Callback { get; set; }

        public QueueMigrateLegacyLocker(Locker locker, Action<Result<Locker>> callback)
        {
            Locker = locker;
            Callback = callback;
        }
    }
}
