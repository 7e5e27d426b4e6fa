using EvriLix.UICommon.Interfaces;

namespace EvriLix.UICommon.ViewModels.Modals
{
    /// <summary>
    /// The modal dialog base under the name that the newer view models use: the application's
    /// ModalDialogScreen, shown through the dialog service.
    /// </summary>
    public class ModalDialogScreen : EvriLix.Application.ModalDialogScreen
    {
        public ModalDialogScreen(IDialogService dialogService) : base(dialogService)
        {
        }
    }
}
