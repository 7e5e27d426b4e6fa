/*
 * Response kinds, each tagged with a Display name in camelCase that gives its text form.
 */
using System.ComponentModel.DataAnnotations;

namespace EvriLix.Cloud.Enums
{
    public enum NLCloudResponseType
    {
        /// <summary>
        /// Unknown has no Display name. It is value 0, so it is what default(NLCloudResponseType)
        /// and any unset field of this type hold.
        /// </summary>
        Unknown,
        [Display(Name = "generateKeysResult")] GenerateKeysResult,
        [Display(Name = "createResult")] CreateResult,
        [Display(Name = "syncResult")] SyncResult,
        [Display(Name = "progress")] Progress,
        [Display(Name = "reconcileLockersResult")] ReconcileLockersResult,
        [Display(Name = "deleteResult")] DeleteResult,
        [Display(Name = "renameResult")] RenameResult,
        [Display(Name = "lsResult")] LsResult,
        [Display(Name = "userMetadataResult")] UserMetadataResult,
        [Display(Name = "error")] Error,
    }
}
