/*
 * Message pairing a DialogType with a Windows Forms DialogResult, both read-only once the
 * constructor sets them.
 */
namespace EvriLix.Data.Client.Messages
{
    using System.Windows.Forms;

    using EvriLix.Data.Client.Enums;

    public class DialogWindowClosedMessage
    {
        public DialogWindowClosedMessage(DialogType dialogType, DialogResult dialogResult)
        {
            this.DialogType = dialogType;
            this.DialogResult = dialogResult;
        }

        public DialogType DialogType { get; }

        public DialogResult DialogResult { get; }
    }
}
