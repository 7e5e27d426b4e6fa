/*
 * Message asking for a dialog window to close. With no arguments, DialogType is null and
 * IsCancelled is false, and both stay settable.
 */
using System;

namespace EvriLix.Data.Client.Messages
{
    public class CloseDialogWindowMessage
    {
        public CloseDialogWindowMessage(Type dialogType = null, bool isCancelled = false)
        {
            DialogType = dialogType;
            IsCancelled = isCancelled;
        }

        public Type DialogType { get; set; }
        public bool IsCancelled { get; set; }
    }
}
