/*
 * Carries the error text that ErrorViewModel shows when it handles it.
 */
namespace EvriLix.Error.Messages
{
    public class ShowErrorScreenMessage
    {
        public ShowErrorScreenMessage(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
    }
}
