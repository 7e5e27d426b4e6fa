/*
 * Lists removals for a locker: pending key ids as Guids and pending shares as strings, next to the
 * locker and the JsonResponse error fields. Both convenience constructors chain into the JSON one
 * with NoError and a null message.
 */
namespace EvriLix.Core.Communication.Models
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using EvriLix.Core.Communication.Enums;
    using EvriLix.Data.Lockers;
    using EvriLix.Data.Models;

    public class RemoveShareRequest : JsonResponse
    {
        [JsonConstructor]
        public RemoveShareRequest(ErrorCode errorCode, string errorMessage, LockerWithErrors locker, IEnumerable<Guid> pendingKeyIdsToRemove, IEnumerable<string> pendingSharesToRemove) : base(errorCode, errorMessage)
        {
            Locker = locker;
            PendingKeyIdsToRemove = pendingKeyIdsToRemove;
            PendingSharesToRemove = pendingSharesToRemove;
        }

        /// <summary>
        /// The sequences are stored as passed, not copied, so a lazy enumerable is evaluated again
        /// each time it is enumerated.
        /// </summary>
        public RemoveShareRequest(LockerWithErrors locker, IEnumerable<Guid> pendingKeyIdsToRemove, IEnumerable<string> pendingSharesToRemove) : this(ErrorCode.NoError, null, locker, pendingKeyIdsToRemove, pendingSharesToRemove) { }

        /// <summary>
        /// A bare Locker is wrapped in a new LockerWithErrors before storage.
        /// </summary>
        public RemoveShareRequest(Locker locker, IEnumerable<Guid> pendingKeyIdsToRemove, IEnumerable<string> pendingSharesToRemove) : this(ErrorCode.NoError, null, new LockerWithErrors(locker), pendingKeyIdsToRemove, pendingSharesToRemove) { }

        public LockerWithErrors Locker { get; }
        public IEnumerable<Guid> PendingKeyIdsToRemove { get; }
        public IEnumerable<string> PendingSharesToRemove { get; }
    }
}
