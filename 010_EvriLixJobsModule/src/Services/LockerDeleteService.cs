/*
 * Deletes the locker a job targets, recording problems on the job instead of throwing. An uncached
 * locker gets RemoteLockerNotFoundException without calling the delete service. Any error from the
 * delete service is reported through the exception handler.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Services;

internal class LockerDeleteService(
    ILockersRepository lockersRepository,
    IItemDeleteService itemDeleteService,
    IExceptionHandler<LockerDeleteService> exceptionHandler) : ILockerDeleteService
{
    private readonly IExceptionHandler<LockerDeleteService> _exceptionHandler = exceptionHandler;
    private readonly IItemDeleteService _itemDeleteService = itemDeleteService;
    private readonly ILockersRepository _lockersRepository = lockersRepository;

    public async Task DeleteLocker(Job job)
    {
        if (!_lockersRepository.TryGetCachedLocker(job.LockerId, out var locker))
        {
            job.Failure = new RemoteLockerNotFoundException(job.LockerId);
            return;
        }

        try
        {
            await _itemDeleteService.DeleteLocker(locker);
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, "Error while deleting locker");
            // The exception is stored unwrapped as the job's failure.
            job.Failure = e;
        }
    }
}
