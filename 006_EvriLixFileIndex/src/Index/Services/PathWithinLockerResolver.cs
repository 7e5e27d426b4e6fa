/*
 * Turns absolute paths into paths relative to a mount path. When no mount path is passed, it uses
 * the locker's current decrypted path.
 */
using EvriLix.Data.Contracts;
using EvriLix.SystemBase;

namespace EvriLix.FileIndex.Index.Services
{
    public class PathWithinLockerResolver : IPathWithinLockerResolver
    {
        private readonly ILockerContainer _lockerContainer;

        public PathWithinLockerResolver(ILockerContainer lockerContainer)
        {
            _lockerContainer = lockerContainer;
        }

        public string GetPathWithinLocker(string fullPath, string mountPath)
        {
            // A null or empty mount path leaves the full path untouched instead of making it
            // relative.
            if (string.IsNullOrEmpty(mountPath)) return fullPath;

            return IO.GetRelativePath(mountPath, fullPath);
        }

        public string GetPathWithinLocker(string fullPath)
        {
            return GetPathWithinLocker(fullPath, _lockerContainer.DecryptedPath);
        }
    }
}
