using Caliburn.Micro;
using EvriLix.Data.Client.Contracts;
using System.Windows;

namespace EvriLix.Application
{
    /// <summary>
    /// Dialog base that returns a Windows Forms result instead of a nullable bool.
    /// </summary>
    public class ModalDialogScreen : Screen, IModalDialog
    {
        public System.Windows.Forms.DialogResult ModalDialogResult { get; protected set; }
        public System.Windows.Forms.DialogResult ShowDialog(IWindowManager windowManager, Window ownerWindow, WindowStartupLocation windowStartupLocation, System.Windows.Forms.DialogResult defaultResult)
        {
            // The default is what the caller gets if the screen closes without setting a result.
            ModalDialogResult = defaultResult;

            // The ExpandoObject acts as the settings dictionary that the window manager applies to
            // the window; setting Owner keeps the dialog modal to that window.
            dynamic dialogSettings = new System.Dynamic.ExpandoObject();
            dialogSettings.WindowStartupLocation = windowStartupLocation;
            dialogSettings.Owner = ownerWindow;
            // Blocks until the dialog closes.
            windowManager.ShowDialog(this, null, dialogSettings);

            return ModalDialogResult;
        }
    }
}
