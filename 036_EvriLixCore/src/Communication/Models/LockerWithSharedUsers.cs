/*
 * Bundles a MountResult with a list of shared-user strings, alongside the JsonResponse error
 * fields; both values are read-only once built.
 */
namespace EvriLix.Core.Communication.Models
{
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using EvriLix.Core.Communication.Enums;

    public class LockerWithSharedUsers : JsonResponse
    {
        [JsonConstructor]
        public LockerWithSharedUsers(ErrorCode errorCode, string errorMessage, MountResult lockerInfo, List<string> sharedUsers) : base(errorCode, errorMessage)
        {
            LockerInfo = lockerInfo;
            SharedUsers = sharedUsers;
        }

        /// <summary>
        /// Success shortcut fixing the error code to NoError and the message to null.
        /// </summary>
        public LockerWithSharedUsers(MountResult lockerInfo, List<string> sharedUsers) : base(ErrorCode.NoError, null)
        {
            LockerInfo = lockerInfo;
            SharedUsers = sharedUsers;
        }

        public MountResult LockerInfo { get; }

        public List<string> SharedUsers { get; }
    }
}
