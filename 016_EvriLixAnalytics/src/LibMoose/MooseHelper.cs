/*
 * Static mappings that turn app values (flags, locker types, permissions, open sources, file
 * category strings) into the Dalnerio enum values used by Moose events. Every method is a pure
 * lookup with no shared state, except GetHardcodedLocker, which builds a fresh Locker stamped with
 * the current time.
 */
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using System;
using System.Security;


namespace EvriLix.Analytics.LibMoose
{
    public static class MooseHelper
    {
        /// <summary>
        /// true maps to FailureWithError, false to FailureNoError.
        /// </summary>
        public static DalnerioEventStatus GetFailureEventStatus(bool isAppStatus)
        {
            return !isAppStatus 
                ? DalnerioEventStatus.FailureNoError 
                : DalnerioEventStatus.FailureWithError;
        }

        public static DalnerioEventTrigger GetEventTrigger(bool isAppTrigger)
        {
            return isAppTrigger ? DalnerioEventTrigger.FromApp : DalnerioEventTrigger.FromOs;
        }

        /// <summary>
        /// Only Shared maps to Shared; Normal and every other type map to Private.
        /// </summary>
        public static DalnerioSyncType GetLockerSyncType(LockerType type)
        {
            return type == LockerType.Shared ? DalnerioSyncType.Shared : DalnerioSyncType.Private;
        }

        /// <summary>
        /// Ownership means Admin permission; any other permission returns false.
        /// </summary>
        public static bool IsOwner(Locker locker)
        {
            return locker.Permission == AclEnum.Admin;
        }

        /// <summary>
        /// Takes no input, so it returns App whatever the context.
        /// </summary>
        public static DalnerioSyncTrigger GetSyncTrigger()
        {
            return DalnerioSyncTrigger.App;
        }
        
        /// <summary>
        /// Each call builds a new Locker with an empty Guid, Admin permission and the current UTC
        /// time, so two results differ in their timestamp.
        /// </summary>
        public static Locker GetHardcodedLocker()
        {
            return new Locker(Guid.Empty, LockerType.Normal, string.Empty, DateTime.UtcNow, int.MinValue, 3, AclEnum.Admin, false, false);
        }

        /// <summary>
        /// The guide and file-association sources count as OS-triggered; any source not listed
        /// falls to FromApp.
        /// </summary>
        public static DalnerioEventTrigger GetEventTriggerForOpenLockerEvent(LockerSource openSource)
        {
            return openSource switch
            {
                LockerSource.HowToGuide => DalnerioEventTrigger.FromOs,
                LockerSource.GuideCard => DalnerioEventTrigger.FromOs,
                LockerSource.FileAssociation or LockerSource.FileAssociationFromOpen => DalnerioEventTrigger.FromOs,
                _ => DalnerioEventTrigger.FromApp
            };
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "Image" or " image" map to Other, as do null
        /// and unknown categories.
        /// </summary>
        public static DalnerioFileType GetMooseFileType(string fileCategory)
        {
            return fileCategory switch
            {
                "image" => DalnerioFileType.Image,
                "audio" => DalnerioFileType.Audio,
                "document" => DalnerioFileType.Document,
                "video" => DalnerioFileType.Video,
                "executable" => DalnerioFileType.Executable,
                "financial" => DalnerioFileType.Financial,
                "scientific" => DalnerioFileType.Scientific,
                "database" => DalnerioFileType.Database,
                "security" => DalnerioFileType.Security,
                "compressed" => DalnerioFileType.Compressed,
                "technology" => DalnerioFileType.Technology,
                "other" => DalnerioFileType.Other,
                _ => DalnerioFileType.Other
            };
        }
    }
}
