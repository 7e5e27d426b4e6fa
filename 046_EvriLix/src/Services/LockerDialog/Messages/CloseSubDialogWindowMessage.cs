/*
 * Message with no data, so its type alone carries the meaning.
 */
namespace EvriLix.Services.LockerDialog.Messages
{
    public class CloseSubDialogWindowMessage
    {
        public CloseSubDialogWindowMessage()
        {
        }
    }
}
