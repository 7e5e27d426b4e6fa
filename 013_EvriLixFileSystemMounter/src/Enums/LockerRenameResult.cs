/*
 * Outcome values returned by ILockerRenameHelper.TryRenameLocker for a locker rename.
 */
namespace EvriLix.FileSystem.Mounter.Enums
{
    public enum LockerRenameResult
    {
        NoChange,
        Success,
        Failure,
        Error
    }
}
