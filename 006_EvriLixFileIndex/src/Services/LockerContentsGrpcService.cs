/*
 * Answers IPC calls about locker contents by forwarding them to the file index manager and
 * wrapping each answer or exception in a Result. Every method catches all exceptions, logs them
 * and returns a failed Result, so callers receive a Result instead of an exception. Only
 * GetLockerContents and UnsubscribeFromPathUpdates first ask the tray locker manager whether the
 * locker exists and return a failure message if it does not. The other methods rely on the file
 * index manager, and its unknown-locker exception becomes a failed Result.
 */
using System;
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Lockers;
using EvriLix.FileIndex.Abstract;
using EvriLix.Logging.Interfaces;
using IFileIndexManager = EvriLix.Core.FilesIndex.IFileIndexManager;
using ILockerContentsGrpcService = EvriLix.Core.FilesIndex.ILockerContentsGrpcService;

namespace EvriLix.FileIndex.Services
{
    public class LockerContentsGrpcService : ILockerContentsGrpcService,
        IGrpcService<ILockerContentsGrpcService>,
        IGrpcServiceBuilder
    {
        private readonly IFileIndexManager _fileIndexManager;
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly IMelranexLogger _logger;
        private readonly ITrashBinIndexManager _trashBinIndexManager;

        public LockerContentsGrpcService(
            IFileIndexManager fileIndexManager,
            ITrayLockerManager trayLockerManager,
            ITrashBinIndexManager trashBinIndexManager,
            IMelranexLogger logger
        )
        {
            _trashBinIndexManager = trashBinIndexManager;
            _fileIndexManager = fileIndexManager;
            this._trayLockerManager = trayLockerManager;
            this._logger = logger;
        }

        /// <summary>
        /// An empty id lists the trash bin directly, without going through the file index manager.
        /// A locker the tray knows but that has no index manager still fails, through the exception
        /// from GetLockerContents caught below.
        /// </summary>
        public async Task<Result<IndexFile[]>> GetLockerContents(Guid lockerId, string relativePath, int recursionDepth, string filter)
        {
            try
            {
                if(lockerId == Guid.Empty)
                {
                    return Result.Ok(_trashBinIndexManager.ListItems(filter));
                }

                if (_trayLockerManager.FindLocker(lockerId) == null)
                {
                    return Result.Fail<IndexFile[]>($"Locker `{lockerId}` was not found.");
                }

                return Result.Ok(await _fileIndexManager.GetLockerContents(lockerId, relativePath, recursionDepth, filter));
            }
            catch (Exception ex)
            {
                _logger.Error("Error has occurred while handling IPC call for locker contents.", ex);
                return Result.Fail<IndexFile[]>(ex);
            }
        }

        /// <summary>
        /// Subscribes before reading, so the returned contents are read after the subscription is
        /// in place; if Subscribe throws, nothing is read. An empty id subscribes to and lists the
        /// trash bin through the file index manager's routing.
        /// </summary>
        public async Task<Result<IndexFile[]>> SubscribeToPathUpdates(Guid lockerId, string relativePath, int recursionDepth, string filter)
        {
            try
            {
                await _fileIndexManager.Subscribe(lockerId, relativePath);
                return Result.Ok(await _fileIndexManager.GetLockerContents(lockerId, relativePath, recursionDepth, filter));
            }
            catch (Exception e)
            {
                _logger.Error("Error has occurred while handling IPC call for locker subscription.", e);
                return Result.Fail<IndexFile[]>(e);
            }
        }

        /// <summary>
        /// There is no tray check here: an unknown locker comes back as the file index manager's
        /// exception, wrapped in a failed Result.
        /// </summary>
        public async Task<Result<IndexFile>> FindItemByPath(Guid lockerId, string relativePath)
        {
            try
            {
                return Result.Ok(await _fileIndexManager.FindItemByPath(lockerId, relativePath));
            }
            catch (Exception e)
            {
                _logger.Error("Error has occurred while handling IPC call for finding file by path.", e);
                return Result.Fail<IndexFile>(e);
            }
        }

        /// <summary>
        /// An empty id returns the total size of the trash bin through the file index manager.
        /// </summary>
        public async Task<Result<long>> GetLockerSize(Guid lockerId)
        {
            try
            {
                return Result.Ok(await _fileIndexManager.GetLockerSize(lockerId));
            }
            catch (Exception e)
            {
                _logger.Error("Error has occurred while handling IPC call for finding file by path.", e);
                return Result.Fail<long>(e);
            }
        }

        /// <summary>
        /// The tray check runs before unsubscribing. For a locker the tray knows, the file index
        /// manager returns quietly even when it has no index for that locker.
        /// </summary>
        public async Task<Result> UnsubscribeFromPathUpdates(Guid lockerId, string relativePath)
        {
            try
            {
                if (_trayLockerManager.FindLocker(lockerId) == null)
                {
                    return Result.Fail($"Locker `{lockerId}` was not found.");
                }

                await _fileIndexManager.Unsubscribe(lockerId, relativePath);
                return Result.Ok();
            }
            catch (Exception ex)
            {
                _logger.Error("Error has occurred while handling IPC call for locker contents.", ex);
                return Result.Fail(ex);
            }
        }
    }
}
