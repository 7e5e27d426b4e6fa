/*
 * Renames a locker to the file name, without extension, taken from a job's path, and records any
 * failure on the job itself instead of throwing, so callers check Job.Failure afterwards.
 */
using System.IO;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

internal class LockerRenameService : ILockerRenameService
{
    private readonly ILockersRepository _lockersRepository;
    private readonly IItemUpdateService _itemUpdateService;
    private readonly IExceptionHandler<LockerRenameService> _exceptionHandler;

    public LockerRenameService(ILockersRepository lockersRepository, IItemUpdateService itemUpdateService, IExceptionHandler<LockerRenameService> exceptionHandler)
    {
        _exceptionHandler = exceptionHandler;
        _itemUpdateService = itemUpdateService;
        _lockersRepository = lockersRepository;
    }

    public async Task RenameLocker(Job job)
    {
        // Only the repository's cache is consulted; a miss fails the job without calling the
        // update service.
        if (!_lockersRepository.TryGetCachedLocker(job.LockerId, out Shared.Data.Locker? locker))
        {
            job.Failure = new RemoteLockerNotFoundException(job.LockerId);
            return;
        }

        // For a path ending in "Reports.txt" the new name is "Reports".
        string newName = Path.GetFileNameWithoutExtension(job.Path);

        try
        {
            await _itemUpdateService.UpdateLockerName(locker, newName);
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, "Error while renaming locker");
            job.Failure = e;
        }
    }
}
