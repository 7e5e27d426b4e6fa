/*
 * Empty message whose type alone serves as the request signal.
 */
namespace EvriLix.Data.Client.Messages
{
    public class CloseActivePopupMessage
    {
        public CloseActivePopupMessage()
        {
        }
    }
}
