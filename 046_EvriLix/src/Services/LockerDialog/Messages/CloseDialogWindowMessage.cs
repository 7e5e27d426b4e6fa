/*
 * Message asking a dialog window to close, optionally naming the dialog's view-model type and
 * whether it was cancelled.
 */
using System;

namespace EvriLix.Services.LockerDialog.Messages
{
    public class CloseDialogWindowMessage
    {
        public Type? DialogType { get; set; }
        public bool IsCancelled { get; set; }

        public CloseDialogWindowMessage(Type? dialogType = null, bool isCancelled = false)
        {
            DialogType = dialogType;
            IsCancelled = isCancelled;
        }
    }
}
