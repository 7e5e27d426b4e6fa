/*
 * Loads lockers in a fixed order and tracks whether that has happened. ReloadLockers reads local
 * lockers, then cloud lockers, then refreshes the tray list, sets AreLockersLoaded and publishes
 * LockersLoaded. Any failure is logged and LockerLoadFailed is published instead. It serves both
 * direct calls and QueueReconcile notifications, while UserKeyChainCreated and
 * AccessTokenDeletedMessage only set or clear the flag.
 */
using EvriLix.Core.Functional;
using EvriLix.Core.Messages;
using EvriLix.Data.Lockers;
using EvriLix.Data.Tray.Contracts;
using EvriLix.Data.Tray.Events;
using EvriLix.Data.Tray.Events.Lockers;
using EvriLix.Data.Tray.MediatorMessages;
using EvriLix.Logging.Interfaces;
using EvriLix.SysTray.Lockers.Interfaces;
using System.Threading.Tasks;
using MediatR;
using EvriLix.SystemBase.Utils;

namespace EvriLix.SysTray.Utils
{
    [AppScope(Scope.AppClient, true, AppUsing.SysTray)]
    public class LockersLoadService : ILockersLoadService, INotificationHandler<UserKeyChainCreated>, INotificationHandler<AccessTokenDeletedMessage>, INotificationHandler<QueueReconcile>
    {
        private readonly ICloudLockerManager _cloudLockerManager;
        private readonly ILocalLockerManager _localLockerManager;
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly IMediator _mediator;
        private readonly IMelranexLogger _logger;

        public bool AreLockersLoaded { get; private set; }

        public LockersLoadService(ICloudLockerManager cloudLockerManager, ILocalLockerManager localLockerManager, ITrayLockerManager trayLockerManager, IMediator mediator, IMelranexLogger logger)
        {
            _cloudLockerManager = cloudLockerManager;
            _localLockerManager = localLockerManager;
            _trayLockerManager = trayLockerManager;
            _mediator = mediator;
            _logger = logger;
        }

        public async Task LoadLockers()
        {
            await ReloadLockers();
        }

        /// <summary>
        /// Returns a Result so reconcile callers learn the outcome, while LoadLockers discards it.
        /// </summary>
        private async Task<Result> ReloadLockers()
        {
            try
            {
                // Saving is suppressed for the whole load and re-enabled in finally, even when a
                // step throws.
                _localLockerManager.SuppressLockersSave = true;
                _localLockerManager.LoadLocalLockers();
                await _cloudLockerManager.LoadCloudLockers();
                await _trayLockerManager.RefreshLockers();
                // Set only after all three steps succeed, so a failure leaves the flag at its
                // previous value rather than clearing it.
                AreLockersLoaded = true;

                await _mediator.Publish(new LockersLoaded());
                return Result.Ok();
            }
            catch (System.Exception ex)
            {
                _logger.Error("Failed to load lockers:", ex);
                await _mediator.Publish(new LockerLoadFailed());
                // The message of the caught exception becomes the failure reason passed to a
                // reconcile callback.
                return Result.Fail(ex.Message);
            }
            finally
            {
                _localLockerManager.SuppressLockersSave = false;
            }
        }

        public void ClearStatus()
        {
            AreLockersLoaded = false;
        }

        public Task Handle(UserKeyChainCreated notification, System.Threading.CancellationToken cancellationToken)
        {
            // Marks lockers as loaded without running a load.
            AreLockersLoaded = true;
            return Task.CompletedTask;
        }

        public Task Handle(AccessTokenDeletedMessage notification, System.Threading.CancellationToken cancellationToken)
        {
            ClearStatus();
            return Task.CompletedTask;
        }

        /// <summary>
        /// A reconcile reloads the lockers; the callback gets the reload's outcome.
        /// </summary>
        public async Task Handle(QueueReconcile notification, System.Threading.CancellationToken cancellationToken)
        {
            var result = await ReloadLockers();
            // A null callback is allowed, and the reload still runs and publishes its events.
            notification.Callback?.Invoke(result);
        }
    }
}
