/*
 * MediatR notification pairing a locker with a callback that takes a Result<Locker>; being a
 * distinct type, it reaches only handlers registered for it.
 */
using System;
using MediatR;
using EvriLix.Core.Functional;
using EvriLix.Data.Lockers;

namespace EvriLix.Core.Messages
{
    public class QueueMigrateLegacyLocker : INotification
    {
        public Locker Locker { get; set; }
        public Action<Result<Locker>> Callback { get; set; }

        public QueueMigrateLegacyLocker(Locker locker, Action<Result<Locker>> callback)
        {
            Locker = locker;
            Callback = callback;
        }
    }
}
