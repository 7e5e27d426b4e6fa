using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Lockers
{
    /// <summary>
    /// The sync state shown for all lockers together should be brought up to date; it tells
    /// whether the cloud queue is still running.
    /// </summary>
    public class UpdateAggregatedSyncStatus : MediatorNotification
    {
        public bool IsQueueRunning { get; }

        public UpdateAggregatedSyncStatus(bool isQueueRunning)
        {
            IsQueueRunning = isQueueRunning;
        }
    }
}
