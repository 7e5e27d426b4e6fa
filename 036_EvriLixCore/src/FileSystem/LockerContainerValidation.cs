using EvriLix.Core.Extensions;
using EvriLix.Data.Enums;
using EvriLix.SystemBase;

namespace EvriLix.Core.FileSystem
{
    /// <summary>
    /// Checks a locker's path before the app opens or creates a locker there.
    /// </summary>
    public static class LockerContainerValidation
    {
        /// <summary>
        /// A locker can be opened when its folder holds a locker; a folder that can't be reached is
        /// Unavailable.
        /// </summary>
        public static PathValidationResult PathValidForOpening(string lockerPath)
        {
            PathValidationResult result = ValidatePath(lockerPath);
            if (result != PathValidationResult.Valid)
            {
                return result;
            }

            if (!IO.DirectoryExists(lockerPath))
            {
                return PathValidationResult.Unavailable;
            }

            return lockerPath.IsLocker() ? PathValidationResult.Valid : PathValidationResult.InvalidPath;
        }

        public static PathValidationResult PathValidForLockerCreation(string lockerPath)
        {
            return ValidatePath(lockerPath);
        }

        private static PathValidationResult ValidatePath(string lockerPath)
        {
            if (string.IsNullOrWhiteSpace(lockerPath) || !System.IO.Path.IsPathFullyQualified(lockerPath))
            {
                return PathValidationResult.InvalidPath;
            }

            return lockerPath.IsSystemDirectory() ? PathValidationResult.SystemFolder : PathValidationResult.Valid;
        }
    }
}
