/*
 * Carries a request to activate a dialog, given either as a Dialogs value alone or as a hosted
 * screen paired with Dialogs.DialogScreen, plus a flag that the sub-dialog container checks before
 * it acts.
 */
using EvriLix.Data.Client.Abstract;
using EvriLix.Data.Client.Enums;

namespace EvriLix.Services.LockerDialog.Messages
{
    public class ActivateDialogWindowMessage
    {
        public Dialogs Dialog;
        
        /// <summary>
        /// Stays null when the message is built from a Dialogs value alone.
        /// </summary>
        public LockerDialogBaseViewModel DialogScreen { get; }
        public bool IsSubdialog { get; }

        public ActivateDialogWindowMessage(Dialogs dialog, bool isSubdialog = false)
        {
            Dialog = dialog;
            IsSubdialog = isSubdialog;
        }

        /// <summary>
        /// Hosted screens always carry Dialogs.DialogScreen, which the sub-dialog container
        /// requires before it activates DialogScreen.
        /// </summary>
        public ActivateDialogWindowMessage(LockerDialogBaseViewModel dialogScreen, bool isSubdialog = false) : this(Dialogs.DialogScreen, isSubdialog)
        {
            DialogScreen = dialogScreen;
        }
    }
}
