/*
 * Renames a locker's container folder on disk and keeps the locker's own rename state in step.
 * TryRenameLocker compares unextended names first, marks the rename as started, and asks the file
 * rename service to move the folder under the extended name. It then completes or cancels the
 * rename on the locker, and maps each outcome to a LockerRenameResult.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Core.Extensions;
using EvriLix.Core.Lockers;
using EvriLix.Data;
using EvriLix.FileSystem.Mounter.Enums;
using EvriLix.FileSystem.Shared.Services.FileRenameService;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.SystemBase.Utils;

namespace EvriLix.FileSystem.Mounter.Helpers
{
    [AppScope(Scope.Mounter, true, AppUsing.Implicit)]
    public class LockerRenameHelper : ILockerRenameHelper
    {
        private readonly IFileRenameService _fileRenameService;

        public LockerRenameHelper(
            IFileRenameService fileRenameService)
        {
            _fileRenameService = fileRenameService;
        }

        public async Task<LockerRenameResult> TryRenameLocker(ManagedLocker locker, string newName)
        {
            try
            {
                // A null locker or a blank name counts as nothing to do, not as an error.
                if (locker == null || string.IsNullOrWhiteSpace(newName))
                {
                    return LockerRenameResult.NoChange;
                }

                var nameLocker = locker.ContainerNameUnextended();

                var nameRenamed = LockerContainerPath.Unextended(newName);

                // Both names are compared in unextended form, so a new name that matches the
                // current one, with or without the extension, is no change, and the locker's
                // rename is still cancelled.
                if (nameLocker.Equals(nameRenamed))
                {
                    locker.CancelRename();
                    return LockerRenameResult.NoChange;
                }

                // The rename is marked as started before the folder move and completed afterwards,
                // whether the move succeeds or fails. If the move throws, the folder is left as it
                // was, so the rename is cancelled instead.
                locker.StartRename(newName);

                try
                {
                    var newNameExt = LockerContainerPath.Extended(newName);

                    var result = await _fileRenameService.RenameFolder(new Folder(locker.Path, null), newNameExt);

                    locker.CompleteRename();

                    // A service result that reports failure gives Failure. Error is kept for
                    // exceptions, which the outer catch turns into a result.
                    return result.Success ? LockerRenameResult.Success : LockerRenameResult.Failure;
                }
                catch
                {
                    locker.CancelRename();
                    // Rethrowing after the cancel lets the outer catch return Error once the
                    // locker has been reset.
                    throw;
                }
            }
            catch
            {
                return LockerRenameResult.Error;
            }
        }
    }
}
