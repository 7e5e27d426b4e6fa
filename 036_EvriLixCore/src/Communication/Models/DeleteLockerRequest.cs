/*
 * Carries a Recent item and a flag saying whether to remove it, alongside the error code and
 * message kept by the JsonResponse base.
 */
using EvriLix.Core.Communication.Enums;
using EvriLix.Data;

namespace EvriLix.Core.Communication.Models
{
    public class DeleteLockerRequest : JsonResponse
    {
        public Recent Recent { get; set; }
        public bool HasToRemoveRecent { get; set; }

        public DeleteLockerRequest(ErrorCode errorCode, string errorMessage, Recent recent, bool hasToRemoveRecent) : base(errorCode, errorMessage)
        {
            Recent = recent;
            HasToRemoveRecent = hasToRemoveRecent;
        }

        /// <summary>
        /// Success form that sets ErrorCode.NoError with a null message, so callers pass only the
        /// payload.
        /// </summary>
        public DeleteLockerRequest(Recent recent, bool hasToRemoveRecent) : base(ErrorCode.NoError, null)
        {
            Recent = recent;
            HasToRemoveRecent = hasToRemoveRecent;
        }
    }
}
