using System.Threading.Tasks;
using System.Windows.Forms;
using EvriLix.Application;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Enums;

namespace EvriLix.FileExplorer.ViewModels
{
    /// <summary>
    /// Asks what to do with items dropped with no modifier key (the locker dialog service opens it
    /// for the drag-and-drop service): Copy answers Yes; closing the window answers None, which cancels.
    /// </summary>
    public class CopyOrMoveAlertViewModel : ModalDialogScreen
    {
        public CopyOrMoveAlertViewModel(IDialogService dialogService)
            : base(dialogService)
        {
        }

        public override DialogType DialogType => DialogType.CopyOrMoveDialog;

        public Task Copy()
        {
            return Close(DialogResult.Yes);
        }
    }
}
