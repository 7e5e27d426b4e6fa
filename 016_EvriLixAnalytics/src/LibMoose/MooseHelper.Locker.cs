using System;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;

namespace EvriLix.Analytics.LibMoose
{
    /// <summary>
    /// The locker fields that the Moose events send, in this version's Dalnerio enums (MooseHelper.cs is
    /// another version's, out of the build).
    /// </summary>
    public static class MooseHelper
    {
        /// <summary>
        /// An app failure is a runtime failure; a user's is an interruption.
        /// </summary>
        public static DalnerioEventStatus GetFailureEventStatus(bool isAppStatus)
        {
            return isAppStatus ? DalnerioEventStatus.DalnerioEventStatusFailureDueToRuntimeException : DalnerioEventStatus.DalnerioEventStatusFailureDueToUserInterrupt;
        }

        public static DalnerioEventTrigger GetEventTrigger(bool isAppTrigger)
        {
            return isAppTrigger ? DalnerioEventTrigger.DalnerioEventTriggerApp : DalnerioEventTrigger.DalnerioEventTriggerUser;
        }

        /// <summary>
        /// The sync events report whole sync runs; this version's DalnerioSyncTrigger names only the change
        /// that started a sync and has no App trigger (the other version's answer), so its first value is sent.
        /// </summary>
        public static DalnerioSyncTrigger GetSyncTrigger()
        {
            return DalnerioSyncTrigger.DalnerioSyncTriggerAdd;
        }

        public static bool IsOwner(this Locker locker)
        {
            return locker.Permission == AclEnum.Owner;
        }

        /// <summary>
        /// A cloud locker syncs in full; a local one does not sync.
        /// </summary>
        public static DalnerioSyncType GetLockerSyncType(this LockerType type)
        {
            return type == LockerType.Cloud ? DalnerioSyncType.DalnerioSyncTypeFull : DalnerioSyncType.DalnerioSyncTypeNone;
        }

        /// <summary>
        /// The placeholder locker of the events sent before a locker exists (a create attempt or failure): empty id
        /// and name, Owner permission, so IsOwner is true for it.
        /// </summary>
        public static Locker GetHardcodedLocker()
        {
            return new Locker(Guid.Empty, LockerType.Local, string.Empty, DateTime.UtcNow, int.MinValue, 3, AclEnum.Owner, false, false);
        }

        /// <summary>
        /// This version's LockerSource names no source that the OS starts (a guide or a file association), so every
        /// open counts as from the app.
        /// </summary>
        public static DalnerioEventTrigger GetEventTriggerForOpenLockerEvent(LockerSource openSource)
        {
            return DalnerioEventTrigger.DalnerioEventTriggerApp;
        }

        /// <summary>
        /// Matching is exact and case-sensitive; null, unknown or differently cased categories fall to Other.
        /// </summary>
        public static DalnerioFileType GetMooseFileType(this string fileCategory)
        {
            return fileCategory switch
            {
                "image" => DalnerioFileType.DalnerioFileTypeImage,
                "audio" => DalnerioFileType.DalnerioFileTypeAudio,
                "document" => DalnerioFileType.DalnerioFileTypeDocument,
                "video" => DalnerioFileType.DalnerioFileTypeVideo,
                "executable" => DalnerioFileType.DalnerioFileTypeExecutable,
                "financial" => DalnerioFileType.DalnerioFileTypeFinancial,
                "scientific" => DalnerioFileType.DalnerioFileTypeScientific,
                "database" => DalnerioFileType.DalnerioFileTypeDatabase,
                "security" => DalnerioFileType.DalnerioFileTypeSecurity,
                "compressed" => DalnerioFileType.DalnerioFileTypeCompressed,
                "technology" => DalnerioFileType.DalnerioFileTypeTechnology,
                _ => DalnerioFileType.DalnerioFileTypeOther
            };
        }
    }
}
