/*
 * Renames the locker a job targets, taking the new name from the job's path. An uncached locker
 * fails the job with RemoteLockerNotFoundException. An update service error is reported and stored
 * on the job rather than thrown.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.VaultManager;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Services;

internal class LockerRenameService(
    ILockersRepository lockersRepository,
    IItemUpdateService itemUpdateService,
    IExceptionHandler<LockerRenameService> exceptionHandler) : ILockerRenameService
{
    private readonly IExceptionHandler<LockerRenameService> _exceptionHandler = exceptionHandler;
    private readonly IItemUpdateService _itemUpdateService = itemUpdateService;
    private readonly ILockersRepository _lockersRepository = lockersRepository;

    public async Task RenameLocker(Job job)
    {
        if (!_lockersRepository.TryGetCachedLocker(job.LockerId, out var locker))
        {
            job.Failure = new RemoteLockerNotFoundException(job.LockerId);
            return;
        }

        // The name is taken without its directory or last extension. For example,
        // "Work/Reports.old" gives "Reports", and a name such as "My.Locker" also loses its last
        // part, giving "My".
        var newName = Path.GetFileNameWithoutExtension(job.Path);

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
