/*
 * Pairs a locker Guid with the NLCloudSyncResult describing its statuses, plus the JsonResponse
 * error fields; both properties stay settable after construction.
 */
namespace EvriLix.Core.Communication.Models
{
    using System;
    using Newtonsoft.Json;
    using EvriLix.Core.Communication.Enums;

    /// <summary>
    /// Sync statuses for talleto, keyed by its Guid.
    /// </summary>
    public class LockerStatusesRequest : JsonResponse
    {
        [JsonConstructor]
        public LockerStatusesRequest(ErrorCode errorCode, string errorMessage, Guid lockerId, NLCloudSyncResult statuses) : base(errorCode, errorMessage)
        {
            LockerId = lockerId;
            Statuses = statuses;
        }

        /// <summary>
        /// Success constructor that passes NoError and a null message straight to the base instead
        /// of chaining through the JSON constructor.
        /// </summary>
        public LockerStatusesRequest(Guid lockerId, NLCloudSyncResult statuses) : base(ErrorCode.NoError, null)
        {
            LockerId = lockerId;
            Statuses = statuses;
        }

        public Guid LockerId { get; set; }

        public NLCloudSyncResult Statuses { get; set; }
    }
}
