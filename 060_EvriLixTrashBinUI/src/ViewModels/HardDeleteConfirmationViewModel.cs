/*
 * Confirmation dialog shown before a permanent delete: each Show method loads a localized header
 * and body, then opens the modal through ModalDialogScreen and returns a task for the result that
 * Confirm or Cancel supplies.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Languages;
using EvriLix.TrashBinUI.Interfaces;
using EvriLix.UICommon.Interfaces;
using EvriLix.UICommon.ViewModels.Modals;

namespace EvriLix.TrashBinUI.ViewModels
{
    public class HardDeleteConfirmationViewModel : ModalDialogScreen, IHardDeleteConfirmationViewModel
    {
        public string Header { get; set; }
        public string Body { get; set; }

        public HardDeleteConfirmationViewModel(IDialogService dialogService) : base(dialogService) {}

        public override DialogType DialogType => DialogType.HardDeleteConfirmation;

        public Task<System.Windows.Forms.DialogResult> ShowForEmptyingTrashBin()
        {
            // The texts are set before ShowDialog so the dialog opens with them; because the
            // module registers one shared instance, each call overwrites the previous texts.
            Header = Strings.EmptyTrashBinActionHeader;
            Body = Strings.EmptyTrashBinActionBody;

            return ShowDialog();
        }

        public Task<System.Windows.Forms.DialogResult> ShowForSingleFile()
        {
            Header = Strings.HardDeleteConfirmationHeader;
            Body = Strings.HardDeleteConfirmationBody;

            return ShowDialog();
        }

        public Task Cancel() => Close(System.Windows.Forms.DialogResult.Cancel);
        /// <summary>
        /// Confirm answers Yes, not OK, so callers must test for DialogResult.Yes.
        /// </summary>
        public Task Confirm() => Close(System.Windows.Forms.DialogResult.Yes);
    }
}
