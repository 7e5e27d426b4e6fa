/*
 * Payload-free message; only its type tells receivers what happened.
 */
namespace EvriLix.Data.Client.Messages.Clipboard
{
    public class ClearClipboardMessage
    {
        public ClearClipboardMessage()
        {
        }
    }
}
