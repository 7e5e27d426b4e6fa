/*
 * Base view model for dialogs. Every close path goes through OnClose. OnClose raises Closed with
 * the dialog's runtime type and result, then asks Caliburn to close the screen.
 */
using System;
using System.Windows.Forms;
using Caliburn.Micro;
using EvriLix.Data.Client.Events;

namespace EvriLix.Data.Client.Abstract
{
    public class LockerDialogBaseViewModel : Caliburn.Micro.Screen
    {
        public event EventHandler<DialogWindowClosedEventArgs> Closed;
        public virtual void OnShown()
        {
        }

        /// <summary>
        /// Closing without an argument reports DialogResult.OK, so a plain dismissal counts as
        /// accepting the dialog.
        /// </summary>
        public virtual void Close()
        {
            OnClose(DialogResult.OK);
        }

        public virtual void Close(DialogResult dialogResult)
        {
            OnClose(dialogResult);
        }

        protected virtual void OnClose(DialogResult dialogResult)
        {
            // Subscribers hear the result first; then the screen closes, and with it the window that shows it.
            Closed?.Invoke(this, GetCloseDialogEventArgs(dialogResult));
            TryCloseAsync();
        }

        /// <summary>
        /// GetType() makes each subclass report its own type rather than this base class.
        /// </summary>
        protected virtual DialogWindowClosedEventArgs GetCloseDialogEventArgs(DialogResult dialogResult)
        {
            return new DialogWindowClosedEventArgs(this.GetType(), dialogResult);
        }
    }
}
