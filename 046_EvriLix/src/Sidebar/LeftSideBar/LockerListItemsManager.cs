/*
 * Keeps the sidebar's bindable Items list matched to the lockers held by the locker manager. The
 * constructor subscribes to both the bulk and the single-locker update events, and either one
 * starts the same full reconciliation without awaiting it. A one-slot semaphore lets only one
 * reconciliation touch Items at a time, so overlapping events wait their turn instead of
 * interleaving edits.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Extensions;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.LeftSideBar;
using EvriLix.Data.Lockers;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Sidebar.LeftSideBar
{
    [AppScope(Scope.Singleton, true, AppUsing.WindowForUwp)]
    public class LockerListItemsManager : ILockerListItemsManager
    {
        private readonly IMelranexLogger _logger;
        private readonly IMainAppLockerManager _lockerManager;
        private readonly ILockerListItemViewModelFactory _lockerListItemViewModelFactory;
        /// <summary>
        /// An initial and maximum count of one makes this a lock that works with await; the finally
        /// block releases it even after a logged failure.
        /// </summary>
        private readonly SemaphoreSlim _lockersUpdateSemaphore = new SemaphoreSlim(1, 1);
        public BindableCollection<ILockerListItemViewModel> Items { get; } = new BindableCollection<ILockerListItemViewModel>();

        public LockerListItemsManager(
            IMelranexLogger logger,
            IMainAppLockerManager lockerManager,
            ILockerListItemViewModelFactory sideBarItemViewModelFactory)
        {
            _logger = logger;
            _lockerManager = lockerManager;
            _lockerListItemViewModelFactory = sideBarItemViewModelFactory;
            _lockerManager.LockersUpdated += OnLockersUpdated;
            _lockerManager.LockerUpdated += OnLockerUpdated;
        }

        public void ClearState()
        {
            Items.Clear();
        }

        private async Task UpdateSidebarLockers()
        {
            await _lockersUpdateSemaphore.WaitAsync();
            var lockers = _lockerManager.Lockers;
            try
            {
                foreach (var locker in lockers)
                {
                    var existingItem = Items.FirstOrDefault(l => l.Value.LockerId == locker.LockerId);
                    if (existingItem == null)
                    {
                        var itemToAdd = _lockerListItemViewModelFactory.Create(locker);
                        Items.Add(itemToAdd);
                    }
                    else if (existingItem.Type != _lockerListItemViewModelFactory.GetLockerListItemType(locker))
                    {
                        Items.Remove(existingItem);
                        Items.Add(_lockerListItemViewModelFactory.Create(locker));
                    }
                }

                // The loop runs over a snapshot because Items changes inside it. An item stays if
                // any current locker has the same path, ignoring case, or the same LockerId.
                var itemsToRemove = Items.ToArray();
                foreach (var locker in itemsToRemove)
                {
                    if (!lockers.Any(l => l.Path.EqualsIgnoringCase(locker.Value.Path) || l.LockerId == locker.Value.LockerId))
                    {
                        Items.Remove(locker);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("Failed to add or update item in LockerListItemsManager.", e);
            }
            finally
            {
                _lockersUpdateSemaphore.Release();
            }
        }

        private void OnLockersUpdated(object sender, EventArgs eventArgs)
        {
            // The returned task is dropped, so the event handler returns at once, and errors show
            // up only through the logger inside the update.
            UpdateSidebarLockers();
        }

        private void OnLockerUpdated(object sender, Locker e)
        {
            UpdateSidebarLockers();
        }
    }
}
