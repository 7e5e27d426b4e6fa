/*
 * Payload-free message; its type alone carries the meaning.
 */
namespace EvriLix.Data.Client.Messages
{
    public class MinimizeApplicationBeforeAuthorizationMessage
    {
        public MinimizeApplicationBeforeAuthorizationMessage()
        {
        }
    }
}
