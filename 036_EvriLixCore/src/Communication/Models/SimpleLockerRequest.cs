/*
 * Pairs a Locker with a sync progress value held as a double, plus the JsonResponse error fields.
 */
namespace EvriLix.Core.Communication.Models
{
    using Newtonsoft.Json;
    using EvriLix.Core.Communication.Enums;
    using EvriLix.Data.Lockers;

    public class SimpleLockerRequest : JsonResponse
    {
        [JsonConstructor]
        public SimpleLockerRequest(ErrorCode errorCode, string errorMessage, Locker locker, double syncProgess)
            : base(errorCode, errorMessage)
        {
            Locker = locker;
            SyncProgress = syncProgess;
        }

        /// <summary>
        /// Success constructor fixing NoError and a null message; it sets both fields directly
        /// rather than chaining to the JSON constructor.
        /// </summary>
        public SimpleLockerRequest(Locker locker, double syncProgess) : base(ErrorCode.NoError, null)
        {
            Locker = locker;
            SyncProgress = syncProgess;
        }

        public Locker Locker { get; set; }

        public double SyncProgress { get; set; }
    }
}
