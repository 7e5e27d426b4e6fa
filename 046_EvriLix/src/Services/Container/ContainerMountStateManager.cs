/*
 * Keeps the mounted container in step with the locker manager's list. Subscriptions made in the
 * constructor route removals, updates and list changes into two steps. UnloadIfMounted drops the
 * current container when its locker goes away or becomes inaccessible, and LoadContainerIfEmpty
 * mounts the first accessible locker when nothing is loaded. A path change reloads the current
 * container from its new path, and the semaphore serializes loads so that overlapping async void
 * handlers cannot interleave.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Lockers.Events;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;
using IContainer = EvriLix.Data.Contracts.IContainer;

namespace EvriLix.Services.Container
{
    [AppScope(Scope.Shared, true, AppUsing.MainApp)]
    public class ContainerMountStateManager : IContainerMountStateManager
    {
        private readonly ICurrentContainer _currentContainer;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// A capacity of 1 makes LoadContainerIfEmpty a critical section, so the HasValue check and
        /// the LoadLocker call run without another load in between.
        /// </summary>
        private readonly SemaphoreSlim _containerLoadSemaphore = new SemaphoreSlim(1, 1);
        private readonly IMainAppLockerManager _lockerManager;
        private readonly IMounterService _mounterService;
        private readonly IMelranexLogger _logger;

        public ContainerMountStateManager(
            IEventAggregator eventAggregator,
            IMounterService mounterService,
            IMainAppLockerManager lockerManager,
            ICurrentContainer currentContainer,
            IMelranexLogger logger
        )
        {
            _eventAggregator = eventAggregator;
            _mounterService = mounterService;
            _lockerManager = lockerManager;
            _currentContainer = currentContainer;
            _lockerManager.LockerRemoved += OnLockerRemoved;
            _lockerManager.LockerPathChanged += OnLockerPathChanged;
            _lockerManager.LockersUpdated += OnLockersUpdated;
            _lockerManager.LockerUpdated += OnLockerUpdated;
            _logger = logger;
        }

        private async void OnLockerUpdated(object sender, Locker updatedLocker)
        {
            if (updatedLocker.IsNotAccessible)
            {
                // Unloading first lets an inaccessible mounted locker be replaced by the next
                // accessible one in the load step that follows.
                await UnloadIfMounted(updatedLocker);
            }

            await LoadContainerIfEmpty();
        }

        private async void OnLockersUpdated(object sender, EventArgs e)
        {
            Locker currentLocker = _currentContainer.GetLocker();
            // When the list has become empty while something is still mounted, it is unloaded and
            // no load is attempted, because nothing is left to load.
            if (currentLocker != null && _lockerManager.Lockers.Length == 0)
            {
                await UnloadIfMounted(currentLocker);
                return;
            }

            await LoadContainerIfEmpty();
        }

        private void OnLockerPathChanged(object sender, LockerPathChangedEventArgs e)
        {
            // Ignores path changes for other lockers; the comparison uses LockerId because the
            // path itself has just changed.
            if (!_currentContainer.HasValue || _currentContainer.GetLocker()?.LockerId != e.Locker.LockerId)
            {
                return;
            }

            _currentContainer.LoadLocker(e.NewPath);
        }

        private async void OnLockerRemoved(object sender, Locker locker)
        {
            await UnloadIfMounted(locker);
            await LoadContainerIfEmpty();
        }

        private async Task UnloadIfMounted(Locker locker)
        {
            // Matching is by path and ignores case, e.g. C:\Lockers\A and c:\lockers\a count as
            // the same locker.
            if (_currentContainer.HasValue
                && _currentContainer.Value.Path.Equals(locker.Path, StringComparison.OrdinalIgnoreCase))
            {
                await _currentContainer.Unload();
                // All is true for an empty list, so removing the last locker also publishes the
                // empty-state message.
                if (_lockerManager.Lockers.All(l =>
                    l.SyncStatus == LockerStatus.LockerNotAvailable || l.IsNotAccessible))
                {
                    await _eventAggregator.PublishOnUIThreadAsync(new EmptyStateChangedMessage());
                }
            }
        }

        private async Task LoadContainerIfEmpty()
        {
            await _containerLoadSemaphore.WaitAsync();
            try
            {
                Locker lockerToLoad;
                if (!_currentContainer.HasValue)
                {
                    // Picks the first accessible locker in list order; if there is none, nothing
                    // is loaded.
                    lockerToLoad = _lockerManager.Lockers.FirstOrDefault(r => !r.IsNotAccessible);
                    if (lockerToLoad == null)
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }

                // A failed mountability check ends the attempt quietly, leaving no container
                // loaded until the next locker event.
                var isLockerAccessible = await _mounterService.IsLockerMountable(lockerToLoad.Path);
                if (!isLockerAccessible.Success)
                {
                    return;
                }

                await _currentContainer.LoadLocker(lockerToLoad.Path);
            }
            catch (Exception e)
            {
                // Exceptions from the check or the load are logged and not rethrown, because every
                // caller here is an async void event handler.
                _logger.Error(
                    "ContainerMountStateManager failed to load the locker.",
                    e,
                    MelranexLoggerScope.Feature);
            }
            finally
            {
                // Releasing in finally frees the semaphore after early returns and failures alike.
                _containerLoadSemaphore.Release();
            }
        }
    }
}
