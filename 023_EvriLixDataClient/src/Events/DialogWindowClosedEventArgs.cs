/*
 * Immutable event data that tells Closed subscribers which dialog type closed and with which
 * DialogResult. The constructor sets both once.
 */
using System;
using System.Windows.Forms;

namespace EvriLix.Data.Client.Events
{
    public class DialogWindowClosedEventArgs : EventArgs
    {
        public Type DialogType { get; }
        public DialogResult DialogResult { get; }

        public DialogWindowClosedEventArgs(Type dialogType, DialogResult dialogResult)
        {
            DialogType = dialogType;
            DialogResult = dialogResult;
        }
    }
}
