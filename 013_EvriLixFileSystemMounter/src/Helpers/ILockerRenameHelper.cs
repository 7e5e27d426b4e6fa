/*
 * Contract for renaming a managed locker asynchronously, with the outcome reported as a
 * LockerRenameResult.
 */
using System.Threading.Tasks;
using EvriLix.Core.Lockers;
using EvriLix.FileSystem.Mounter.Enums;

namespace EvriLix.FileSystem.Mounter.Helpers
{
    public interface ILockerRenameHelper
    {
        Task<LockerRenameResult> TryRenameLocker(ManagedLocker locker, string newName);
    }
}
