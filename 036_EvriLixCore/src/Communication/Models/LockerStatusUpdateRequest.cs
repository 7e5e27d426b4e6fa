/*
 * Extends LockerRequest with an IsSyncRunning flag; the error fields and locker go to the base,
 * whose LocalOperationOnly therefore keeps its default of false for every instance of this type.
 */
namespace EvriLix.Core.Communication.Models
{
    using Newtonsoft.Json;
    using EvriLix.Core.Communication.Enums;
    using EvriLix.Data.Lockers;
    using EvriLix.Data.Models;

    public class LockerStatusUpdateRequest : LockerRequest
    {
        [JsonConstructor]
        public LockerStatusUpdateRequest(bool isSyncRunning, ErrorCode errorCode, string errorMessage, LockerWithErrors locker) : base(errorCode, errorMessage, locker)
        {
            IsSyncRunning = isSyncRunning;
        }

        /// <summary>
        /// Success overloads pass string.Empty as the message rather than null, as LockerRequest's
        /// own shortcuts do; the Locker overload wraps it in a new LockerWithErrors.
        /// </summary>
        public LockerStatusUpdateRequest(bool isSyncRunning, LockerWithErrors locker) : this(isSyncRunning, ErrorCode.NoError, string.Empty, locker)
        {
            IsSyncRunning = isSyncRunning;
        }

        public LockerStatusUpdateRequest(bool isSyncRunning, Locker locker) : this(isSyncRunning, ErrorCode.NoError, string.Empty, new LockerWithErrors(locker))
        {
            IsSyncRunning = isSyncRunning;
        }

        public bool IsSyncRunning { get; set; }
    }
}
