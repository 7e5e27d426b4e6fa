/*
 * Maps a native action type to its transfer direction and to the progress status shown for it;
 * values not listed fall through to Unknown in both methods.
 */
using EvriLix.Core.Enums;
using EvriLix.Core.Functional;

using ralveria_bridge;

using DirectionEnum = EvriLix.Data.Enums.DirectionEnum;

namespace EvriLix.Cloud.RalveRia.Utils
{
    public static class ActionTypeExtensions {
        public static DirectionEnum ToDirectionEnum(this ActionType actionType)
        {
            switch (actionType)
            {
                // Both count as uploads, although LOCK reports Locking rather than Uploading
                // below.
                case ActionType.LOCK:
                case ActionType.UPDATE:
                    return DirectionEnum.Upload;

                // All three are downloads, and all three report Unlocking below.
                case ActionType.UNLOCK:
                case ActionType.CREATE_LOCK:
                case ActionType.FETCH_UNLOCK:
                    return DirectionEnum.Download;

                default:
                    return DirectionEnum.Unknown;
            }
        }

        public static CloudProgressStatus ToProgressStatus(this ActionType actionType)
        {
            switch (actionType)
            {
                // Only ToProgressStatus tells LOCK and UPDATE apart.
                case ActionType.LOCK:
                    return CloudProgressStatus.Locking;
                case ActionType.UPDATE:
                    return CloudProgressStatus.Uploading;
                case ActionType.UNLOCK:
                case ActionType.CREATE_LOCK:
                case ActionType.FETCH_UNLOCK:
                    return CloudProgressStatus.Unlocking;
                default:
                    return CloudProgressStatus.Unknown;
            }
        }
    }
}
