/*
 * Keeps a cache of locker sizes in bytes, keyed by locker id, and publishes the size of the
 * currently mounted locker to the UI as a LockerInfoMessage. The mounted container arrives through
 * MountedLockerPathMessage and is stored in _lockerContainer; until then PublishLockerInfo does
 * nothing. UpdateLockerSize records a new size and republishes. When no size is cached for the
 * mounted locker, PublishLockerInfo fetches it over the locker-contents gRPC service, caches it
 * and publishes it, and publishes 0 when the fetch fails.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.FilesIndex;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Contracts;
using EvriLix.Data.Lockers;
using EvriLix.Logging.Interfaces;
using EvriLix.Sidebar.Messages;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Services.LockerSizeUpdate {
    [AppScope(Scope.Singleton, true, AppUsing.UI)]
    public class LockerSizeUpdateService : ILockerSizeUpdateService, IHandle<MountedLockerPathMessage> {
        private readonly ILockerContentsGrpcService _lockerContentsGrpcService;
        private readonly ILockerManager _lockerManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMelranexLogger _logger;
        /// <summary>
        /// Only TrySetNewLockerSize writes entries, so the cache never holds a negative size. No
        /// code here removes entries.
        /// </summary>
        private readonly Dictionary<Guid, long> _lockerSizes = new Dictionary<Guid, long>();

        /// <summary>
        /// Null until the first MountedLockerPathMessage is handled.
        /// </summary>
        private ILockerContainer _lockerContainer;

        public LockerSizeUpdateService(
            ILockerContentsGrpcService lockerContentsGrpcService,
            ILockerManager lockerManager,
            IEventAggregator eventAggregator,
            IMelranexLogger logger
        ) {
            _lockerContentsGrpcService = lockerContentsGrpcService;
            _eventAggregator = eventAggregator;
            _logger = logger;
            _lockerManager = lockerManager;
        }

        public async Task UpdateLockerSize(Guid lockerId, long lockerSizeBytes) {
            // A negative size is rejected and nothing is published; for example, -1 leaves both
            // the cache and the UI unchanged.
            if (!TrySetNewLockerSize(lockerId, lockerSizeBytes)) {
                return;
            }

            await PublishLockerInfo();
        }

        public async Task PublishLockerInfo() {
            if (_lockerContainer is null) {
                return;
            }

            // The locker is found by the mounted container's path; if the manager has no match,
            // nothing is published.
            var locker = _lockerManager.FindLocker(_lockerContainer.Path);

            if (locker is null) {
                return;
            }

            // A cache hit publishes at once; a miss triggers a remote fetch, which publishes by
            // itself.
            if (_lockerSizes.TryGetValue(locker.LockerId, out var lockerSize)) {
                await _eventAggregator.PublishOnUIThreadAsync(new LockerInfoMessage(lockerSize, $"{_lockerContainer.Name}.locker", _lockerContainer.Path, _lockerContainer.IsCloudLocker));
            } else {
                await GetLockerSizeAndRePublishEvent(locker.LockerId);
            }
        }

        private bool TrySetNewLockerSize(Guid lockerId, long lockerSizeBytes) {
            if (lockerSizeBytes < 0) {
                return false;
            }

            // Overwrites any earlier value, so the latest call wins; 0 is accepted as a valid
            // size.
            _lockerSizes[lockerId] = lockerSizeBytes;

            return true;
        }

        private async Task GetLockerSizeAndRePublishEvent(Guid lockerId) {
            try {
                long lockerSizeBytes = 0;
                var result = await _lockerContentsGrpcService.GetLockerSize(lockerId);

                // If the call fails or returns a negative value, lockerSizeBytes stays 0 and
                // nothing is cached, so the next PublishLockerInfo tries the fetch again.
                if (result.Success && TrySetNewLockerSize(lockerId, result.Value)) {
                    lockerSizeBytes = result.Value;
                }

                // Name, path and cloud flag are read from _lockerContainer after the await, not
                // captured before it.
                await _eventAggregator.PublishOnUIThreadAsync(new LockerInfoMessage(lockerSizeBytes, $"{_lockerContainer.Name}.locker", _lockerContainer.Path, _lockerContainer.IsCloudLocker));
            } catch (Exception ex) {
                _logger.Error("Error while trying to fetch locker size", ex);
                // The error is logged and the UI still gets a message, with size 0.
                await _eventAggregator.PublishOnUIThreadAsync(new LockerInfoMessage(0, $"{_lockerContainer.Name}.locker", _lockerContainer.Path, _lockerContainer.IsCloudLocker));
            }
        }

        public Task HandleAsync(MountedLockerPathMessage message, System.Threading.CancellationToken cancellationToken) {
            // This only stores the container and publishes nothing, so the new locker's size
            // appears only after PublishLockerInfo is called.
            _lockerContainer = message.LockerContainer;
            return Task.CompletedTask;
        }
    }
}
