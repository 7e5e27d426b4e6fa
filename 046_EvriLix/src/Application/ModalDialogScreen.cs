/*
 * Base Caliburn.Micro screen for modal dialogs that keeps a DialogResult for whoever opened it.
 * While the dialog is open, Close stores the chosen result and closes the screen, and the showing
 * code then reads ModalDialogResult. The window-manager overload sets a default result first, and
 * that default stands if the dialog closes without Close.
 */
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Enums;
using System.Threading.Tasks;
using System.Windows;

namespace EvriLix.Application
{
    public class ModalDialogScreen : Screen, IModalDialog, Data.Client.Contracts.Windows.IModalDialog
    {
        public System.Windows.Forms.DialogResult ModalDialogResult { get; protected set; }
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Leaves the dialog service unset, so ShowDialog() needs an instance built with the other
        /// constructor.
        /// </summary>
        public ModalDialogScreen()
        {
        }

        /// <summary>
        /// The dialogs that show themselves (ShowDialog()) go through this service.
        /// </summary>
        public ModalDialogScreen(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        public virtual DialogType DialogType { get; }

        public Task<System.Windows.Forms.DialogResult> ShowDialog()
            => Task.FromResult(_dialogService.ShowDialog(this, ModalDialogResult));

        /// <summary>
        /// The result is kept for the caller of ShowDialog, then the screen closes.
        /// </summary>
        public virtual Task Close(System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.DialogResult.None)
        {
            ModalDialogResult = dialogResult;
            return TryCloseAsync();
        }

        public System.Windows.Forms.DialogResult ShowDialog(IWindowManager windowManager, Window ownerWindow, WindowStartupLocation windowStartupLocation, System.Windows.Forms.DialogResult defaultResult)
        {
            // Set before showing so that closing the window any other way returns this default
            // instead of a stale result.
            ModalDialogResult = defaultResult;

            // The window manager applies each member of this settings object to the matching
            // property of the created window.
            dynamic dialogSettings = new System.Dynamic.ExpandoObject();
            dialogSettings.WindowStartupLocation = windowStartupLocation;
            dialogSettings.Owner = ownerWindow;
            windowManager.ShowDialog(this, null, dialogSettings);

            return ModalDialogResult;
        }
    }
}
