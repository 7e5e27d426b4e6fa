/*
 * Sync status screen for a sidebar locker, holding progress and status that raise change
 * notifications through Set. SideBarItemViewModel pushes its own SyncStatus and SyncProgress into
 * it.
 */
using System.Runtime.CompilerServices;
using System.Windows.Media.Animation;
using Caliburn.Micro;
using EvriLix.Data.Enums;

namespace EvriLix.Sidebar.LeftSideBar.ViewModels
{
    public class LockerSyncStatusViewModel : Screen
    {
        private double _syncProgress;

        public double SyncProgress
        {
            get => _syncProgress;
            set => Set(ref _syncProgress, value);
        }

        private LockerStatus _syncStatus;

        public LockerStatus SyncStatus
        {
            get => _syncStatus;
            set => Set(ref _syncStatus, value);
        }
    }
}
