/*
 * Reports the outcome of creating a locker: its path, decrypted path and shared users, plus the
 * error fields passed to JsonResponse. The four constructors cover deserialization, success with
 * full details, success with only a path, and failure.
 */
namespace EvriLix.Core.Communication.Models
{
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using EvriLix.Core.Communication.Enums;

    public class LockerCreateResult : JsonResponse
    {
        [JsonConstructor]
        public LockerCreateResult(ErrorCode errorCode, string errorMessage, string path, string decryptedPath, List<string> sharedUsers) : base(errorCode, errorMessage)
        {
            Path = path;
            DecryptedPath = decryptedPath;
            SharedUsers = sharedUsers;
        }

        public LockerCreateResult(string path, string decryptedPath, List<string> sharedUsers) : base(ErrorCode.NoError, null)
        {
            Path = path;
            DecryptedPath = decryptedPath;
            SharedUsers = sharedUsers;
        }

        /// <summary>
        /// Path-only success; DecryptedPath and SharedUsers stay null until assigned through their
        /// setters.
        /// </summary>
        public LockerCreateResult(string path) : base(ErrorCode.NoError, null)
        {
            Path = path;
        }

        /// <summary>
        /// Failure case: Path, DecryptedPath and SharedUsers all stay null.
        /// </summary>
        public LockerCreateResult(ErrorCode errorCode, string errorMessage) : base(errorCode, errorMessage)
        {
        }
        public string Path { get; }
        public string DecryptedPath { get; set; }
        public List<string> SharedUsers { get; set; }
    }
}
