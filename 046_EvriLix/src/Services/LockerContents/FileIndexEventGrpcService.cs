/*
 * Receives file-index events for a locker and forwards them to the locker contents service. For
 * content changes and resets, it then also updates the locker size. Each handler catches every
 * exception, logs it and returns a failed Result, so errors reach the caller as values and are
 * never thrown.
 */
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Data.FileIndex;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Services.LockerSizeUpdate;
using System;
using System.Threading.Tasks;

namespace EvriLix.Services.LockerContents {
    public class FileIndexEventGrpcService : IFileIndexEventGrpcService {
        private readonly ILockerContentsService _lockerContentsService;
        private readonly ILockerSizeUpdateService _lockerSizeUpdateService;
        private readonly IMelranexLogger _logger;

        public FileIndexEventGrpcService(
            ILockerContentsService lockerContentsService,
            ILockerSizeUpdateService lockerSizeUpdateService,
            IMelranexLogger logger)
        {
            _lockerContentsService = lockerContentsService;
            _logger = logger;
            _lockerSizeUpdateService = lockerSizeUpdateService;
        }

        /// <summary>
        /// The size update runs only after content processing completes. If ProcessContentChanges
        /// throws, the size is not updated and the method returns Fail with that exception.
        /// </summary>
        public async Task<Result> BroadcastPathContentsChangeEvent(Guid lockerId, string path, FileIndexChanges changedFiles, long totalLockerSize) {
            try {
                await _lockerContentsService.ProcessContentChanges(lockerId, path, changedFiles);
                await _lockerSizeUpdateService.UpdateLockerSize(lockerId, totalLockerSize);
                return Result.Ok();
            } catch (Exception ex) {
                _logger.Error("Unexpected error while handling index changes call.", ex);
                return Result.Fail(ex);
            }
        }

        /// <summary>
        /// Works like BroadcastPathContentsChangeEvent, but replaces the path's contents with the
        /// full file list instead of applying a set of changes. The locker size is updated
        /// afterwards.
        /// </summary>
        public async Task<Result> BroadcastPathContentsResetEvent(
            Guid lockerId,
            string path,
            IndexFile[] files,
            long totalLockerSize) {

            try {
                await _lockerContentsService.ProcessContentReset(lockerId, path, files);
                await _lockerSizeUpdateService.UpdateLockerSize(lockerId, totalLockerSize);
                return Result.Ok();
            } catch (Exception ex) {
                _logger.Error("Unexpected error while handling content reset call.", ex);
                return Result.Fail(ex);
            }
        }

        /// <summary>
        /// Unlike the other two handlers, a status change carries no size total, so the locker size
        /// is left untouched.
        /// </summary>
        public async Task<Result> BroadcastFileStatusChangeEvent(Guid lockerId, string path, FileStatusChange[] changes) {
            try {
                await _lockerContentsService.ProcessFileStatusUpdate(lockerId, path, changes);
                return Result.Ok();
            } catch (Exception ex) {
                _logger.Error("Unexpected error while handling file status change event.", ex);
                return Result.Fail(ex);
            }
        }
    }
}
