using EvriLix.Application;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Enums;

namespace EvriLix.Cloud.ViewModels
{
    /// <summary>
    /// Tells the user that a locker's sync failed (the locker dialog service opens it for a locker);
    /// the dialog only closes.
    /// </summary>
    public class SyncFailedViewModel : ModalDialogScreen
    {
        public SyncFailedViewModel(IDialogService dialogService)
            : base(dialogService)
        {
        }

        public override DialogType DialogType => DialogType.SyncFailed;
    }
}
