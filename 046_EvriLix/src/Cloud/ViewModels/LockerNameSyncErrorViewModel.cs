using EvriLix.Application;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Enums;

namespace EvriLix.Cloud.ViewModels
{
    /// <summary>
    /// Tells the user that a cloud locker's name could not be synced (the locker dialog service opens
    /// it on the tray's LockerNameSyncError message); the dialog only closes.
    /// </summary>
    public class LockerNameSyncErrorViewModel : ModalDialogScreen
    {
        public LockerNameSyncErrorViewModel(IDialogService dialogService)
            : base(dialogService)
        {
        }

        public override DialogType DialogType => DialogType.LockerNameSyncError;
    }
}
