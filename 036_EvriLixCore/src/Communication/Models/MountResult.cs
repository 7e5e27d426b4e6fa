/*
 * Plain mutable record of a mount attempt: two flags, the LockerLoadResult, both paths and an
 * optional error text.
 */
namespace EvriLix.Core.Communication.Models
{
    using EvriLix.Data.Enums;

    public class MountResult
    {
        /// <summary>
        /// error defaults to null, so success callers can omit it; nothing ties Error to the other
        /// fields.
        /// </summary>
        public MountResult(bool isMounted, LockerLoadResult result, string decryptedPath, string path, bool isActive, string error = null)
        {
            IsMounted = isMounted;
            Result = result;
            DecryptedPath = decryptedPath;
            Path = path;
            IsActive = isActive;
            Error = error;
        }

        public bool IsMounted { get; set; }

        public LockerLoadResult Result { get; set; }

        public string DecryptedPath { get; set; }

        public string Path { get; set; }

        public bool IsActive { get; set; }

        public string Error { get; set; }
    }
}
