/*
 * Handles LockerRemoteDelete, which is chosen for a tagged, in-sync locker folder whose
 * placeholder id resolves to no tree node. It deletes the local folder unless the locker id still
 * appears in the repository's locker item metadata. It returns None on every path, so it never
 * queues a file operation. Failures are passed to the exception handler, with the path hashed in
 * the message.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using OneOf;
using OneOf.Types;

namespace EvriLix.FileTreeModule;

internal class LockerDeletedRemotelyHandler : BaseLockerReconcilerHandler
{
    private readonly IPathHashConverter _pathHashConverter;

    private readonly IFileOperationWrapper _fileOperationWrapper;

    private readonly IExceptionHandler<LockerDeletedRemotelyHandler> _exceptionHandler;

    private readonly ILogger<LockerDeletedRemotelyHandler> _logger;
    private readonly ICorruptedLockersManager _corruptedLockersManager;
    private readonly IItemsRepository _itemsRepository;

    public LockerDeletedRemotelyHandler(
        ReconciledLockerInfo info,
        IPathHashConverter pathHashConverter,
        IFileOperationWrapper fileOperationWrapper,
        IExceptionHandler<LockerDeletedRemotelyHandler> exceptionHandler,
        ILogger<LockerDeletedRemotelyHandler> logger,
        ICorruptedLockersManager corruptedLockersManager,
        IItemsRepository itemsRepository) : base(info)
    {
        _exceptionHandler = exceptionHandler;
        _logger = logger;
        _pathHashConverter = pathHashConverter;
        _fileOperationWrapper = fileOperationWrapper;
        _corruptedLockersManager = corruptedLockersManager;
        _itemsRepository = itemsRepository;
    }

    public override LockerReconcilerAction Action => LockerReconcilerAction.LockerRemoteDelete;

    public override async Task<OneOf<FileOperationRequest, None>> Reconcile(string path)
    {
        try
        {
            // The tree has no node for this id, but the repository metadata is checked as well. If
            // the locker is still listed there, the folder is kept instead of deleted.
            IEnumerable<VaultItemWithoutValue> lockerItems = await _itemsRepository.GetLockerItemsMetadata();
            bool isInRaw = lockerItems.Any(i => i.Id == this.LockerId);
            if (isInRaw)
            {
                _logger.LogInformation("Skipped locker deleting because it was found in raw items.");
                return new None();
            }

            _fileOperationWrapper.DeleteDir(path, true);
        }
        catch (Exception e)
        {
            // Only the hashed form of the path goes into the error message.
            _exceptionHandler.HandleAsError(e, $"Error when deleting locker local folder, path: `{_pathHashConverter.GetHashedPath(path)}`", true);
        }

        return new None();
    }
}
