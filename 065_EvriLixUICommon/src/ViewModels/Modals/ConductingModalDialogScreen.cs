using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Caliburn.Micro;
using EvriLix.Data.Client.Enums;
using EvriLix.UICommon.Interfaces;

namespace EvriLix.UICommon.ViewModels.Modals
{
    /// <summary>
    /// A modal dialog that conducts several screens (one active at a time), shown and closed like
    /// ModalDialogScreen.
    /// </summary>
    public class ConductingModalDialogScreen<T> : Conductor<T>.Collection.OneActive,
        EvriLix.Data.Client.Contracts.IModalDialog, EvriLix.Data.Client.Contracts.Windows.IModalDialog
        where T : class
    {
        private readonly IDialogService _dialogService;

        public ConductingModalDialogScreen(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        public DialogResult ModalDialogResult { get; protected set; }

        public virtual DialogType DialogType { get; }

        public Task<DialogResult> ShowDialog()
            => Task.FromResult(_dialogService.ShowDialog(this, ModalDialogResult));

        /// <summary>
        /// The result is kept for the caller of ShowDialog, then the dialog closes.
        /// </summary>
        public virtual Task Close(DialogResult dialogResult = DialogResult.None)
        {
            ModalDialogResult = dialogResult;
            return TryCloseAsync();
        }

        public DialogResult ShowDialog(IWindowManager windowManager, Window ownerWindow, WindowStartupLocation windowStartupLocation, DialogResult defaultResult)
        {
            // What the caller gets if the dialog closes without setting a result.
            ModalDialogResult = defaultResult;

            dynamic dialogSettings = new System.Dynamic.ExpandoObject();
            dialogSettings.WindowStartupLocation = windowStartupLocation;
            dialogSettings.Owner = ownerWindow;
            // Blocks until the dialog closes.
            windowManager.ShowDialog(this, null, dialogSettings);

            return ModalDialogResult;
        }
    }
}
