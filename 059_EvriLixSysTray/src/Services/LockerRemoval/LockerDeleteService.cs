/*
 * Removes lockers in three ways: dropping a locker from the tray list after unmounting it, asking
 * for a cloud deletion through a mediator message, and deleting it locally through the mounter
 * helper. Each entry point first looks the locker up and treats a locker that cannot be found as
 * success. Analytics events are sent around each attempt; for cloud deletion the outcome is
 * reported by a callback carried inside the LockerDeleteRequired message, which sends migration
 * events only for lockers whose CloudCryptoVersion is 1.
 */
using System;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.FileSystem;
using EvriLix.Core.Functional;
using EvriLix.Core.Topics.Common.LockerEvents;
using EvriLix.Core.Topics.FileSystem.Cloud;
using EvriLix.Core.Topics.LockerMigration;
using EvriLix.Core.Wrappers;
using EvriLix.Data.Tray.Events.Cloud;
using EvriLix.Data.Tray.Events.Lockers;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Data.Languages;

namespace EvriLix.SysTray.Services.LockerRemoval
{
    public class LockerDeleteService : IGrpcService<ILockerDeleteService>, ILockerDeleteService
    {
        private readonly ICloudLockerEventsService _cloudLockerEventsService;
        private readonly ILockerEventsWrapper _lockerEventsWrapper;
        private readonly ILockerMigrationEventsService _lockerMigrationEventsService;
        private readonly IMounterHelper _mounterHelper;
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly IMediator _mediator;
        private readonly IMelranexLogger _logger;
        private readonly IMessageGrpcService _messageGrpcService;

        public LockerDeleteService(
            IMounterHelper mounterHelper,
            ITrayLockerManager trayLockerManager,
            IMediator mediator,
            ILockerEventsWrapper lockerEventsWrapper,
            ILockerMigrationEventsService lockerMigrationEventsService,
            ICloudLockerEventsService cloudLockerEventsService,
            IMessageGrpcService messageGrpcService,
            IMelranexLogger logger)
        {
            _messageGrpcService = messageGrpcService;
            _logger = logger;
            _mounterHelper = mounterHelper;
            _trayLockerManager = trayLockerManager;
            _mediator = mediator;
            _cloudLockerEventsService = cloudLockerEventsService;
            _lockerEventsWrapper = lockerEventsWrapper;
            _lockerMigrationEventsService = lockerMigrationEventsService;
        }

        /// <summary>
        /// The locker is removed from the list only after UnmountAndMountNext succeeds, so a failed
        /// unmount leaves it listed and returns the unmount error as is; exceptions are logged and
        /// reported through Strings.FailedToRemoveLocker.
        /// </summary>
        public async Task<Result> RemoveLockerFromList(string path)
        {
            var lockerToDelete = _trayLockerManager.FindLocker(path);

            if (lockerToDelete == null)
            {
                return Result.Ok();
            }

            try
            {
                var unmountAndMountNext = await _mounterHelper.UnmountAndMountNext(lockerToDelete);

                if (!unmountAndMountNext.Success)
                {
                    return Result.Fail(unmountAndMountNext.Error);
                }

                _trayLockerManager.RemoveLocker(lockerToDelete.Path);
                _lockerEventsWrapper.SendLockerRemoveSuccessToAnalytics(lockerToDelete);
                return Result.Ok();
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to remove locker", ex);

                return Result.Fail(
                    string.Format(Strings.FailedToRemoveLocker, ex.Message));
            }
        }

        /// <summary>
        /// Returns Ok as soon as the delete request is published; whether the deletion actually
        /// succeeded reaches only the callback, which sends the analytics.
        /// </summary>
        public async Task<Result> DeleteLockerCloud(Guid lockerId)
        {
            var lockerToDelete = _trayLockerManager.FindLocker(lockerId);

            if (lockerToDelete == null)
            {
                return Result.Ok();
            }

            _cloudLockerEventsService.DeleteLockerAttempt(lockerToDelete);
            // The callback captures the locker found before publishing, so the analytics describe
            // that locker even if it has left the manager by the time the result arrives.
            await _mediator.Publish(new LockerDeleteRequired(lockerId, result =>
            {
                HandleCloudLockerDeletionAnalytics(lockerToDelete, result);
            }));

            return Result.Ok();
        }

        private void HandleCloudLockerDeletionAnalytics(
            Locker lockerToDelete,
            Result result)
        {
            SendV1LockerAnalytics(lockerToDelete, result);
            SendCLoudLockerDeletionAnalytics(lockerToDelete, result);
        }

        /// <summary>
        /// A locker that cannot be found still gets the delete-finished message and an Ok result,
        /// the same as a successful deletion; a failed deletion returns without that message and
        /// without publishing LockerDeleted.
        /// </summary>
        public async Task<Result> DeleteLockerLocally(Guid lockerId)
        {
            var lockerToDelete = _trayLockerManager.FindLocker(lockerId);

            if (lockerToDelete == null)
            {
                await _messageGrpcService.SendLockerDeleteFinishedMessage();
                return Result.Ok();
            }

            _lockerEventsWrapper.SendDeleteLockerAttemptToAnalytics(lockerToDelete);

            var localDeleteResult = await LocalLockerDeletion(lockerToDelete);

            if (!localDeleteResult.Success)
            {
                _lockerEventsWrapper.SendDeleteLockerAppFailureToAnalytics(lockerToDelete);
                return localDeleteResult;
            }

            // On success the finished message, the success analytics and the LockerDeleted
            // notification follow in that order, all after the mounter has deleted the locker.
            await _messageGrpcService.SendLockerDeleteFinishedMessage();
            _lockerEventsWrapper.SendLockerDeleteSuccessToAnalytics(lockerToDelete);
            _mediator.Publish(new LockerDeleted(lockerId));

            return localDeleteResult;
        }

        /// <summary>
        /// Steps run in a fixed order: unmount first, then refuse a locker whose SyncStatus is
        /// Error_Unknown, then delete; a locker in that status is therefore left unmounted but not
        /// deleted. Every failure, including exceptions, yields the same DeleteLockerFailedTryAgain
        /// message.
        /// </summary>
        private async Task<Result> LocalLockerDeletion(Locker lockerToDelete)
        {
            try
            {
                var unmountAndMountNext = await _mounterHelper.UnmountAndMountNext(lockerToDelete);

                if (!unmountAndMountNext.Success)
                {
                    return Result.Fail(Strings.DeleteLockerFailedTryAgain);
                }

                if (lockerToDelete.SyncStatus == LockerStatus.Error_Unknown)
                {
                    return Result.Fail(Strings.DeleteLockerFailedTryAgain);
                }

                var lockerDeleted = await _mounterHelper.DeleteLocker(lockerToDelete);

                if (!lockerDeleted)
                {
                    return Result.Fail(Strings.DeleteLockerFailedTryAgain);
                }

                return Result.Ok();
            }
            catch (Exception ex)
            {
                _logger.Error("Local locker deletion failed", ex);
                return Result.Fail(Strings.DeleteLockerFailedTryAgain);
            }
        }
        
        /// <summary>
        /// Migration analytics apply only when CloudCryptoVersion equals 1; for example a version 2
        /// locker sends nothing here but still gets the general cloud deletion events.
        /// </summary>
        private void SendV1LockerAnalytics(Locker locker, Result result)
        {
            if (locker.CloudCryptoVersion != 1)
            {
                return;
            }

            if (result.Success)
            {
                _lockerMigrationEventsService.SuccessfulV1Delete();
                return;
            }

            _lockerMigrationEventsService.FailedV1Delete();
        }
        
        /// <summary>
        /// Success and failure each send exactly one cloud deletion event for the locker.
        /// </summary>
        private void SendCLoudLockerDeletionAnalytics(Locker locker, Result result)
        {
            if (result.Success)
            {
                _cloudLockerEventsService.DeleteLockerSuccess(locker);
                return;
            }

            _cloudLockerEventsService.DeleteLockerAppFailure(locker);
        }
    }
}
