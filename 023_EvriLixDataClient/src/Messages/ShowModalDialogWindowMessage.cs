/*
 * Message carrying a LockerDialogBaseViewModel to be shown as a modal dialog window. The dialog is
 * fixed at construction.
 */
using EvriLix.Data.Client.Abstract;

namespace EvriLix.Data.Client.Messages
{
    public class ShowModalDialogWindowMessage
    {
        public ShowModalDialogWindowMessage(LockerDialogBaseViewModel dialog)
        {
            Dialog = dialog;
        }

        public LockerDialogBaseViewModel Dialog { get; }
    }
}
