/*
 * Member-free signal message built by a parameterless constructor.
 */
namespace EvriLix.Data.Client.Messages
{
    public class UserAuthenticatedMessage
    {
        public UserAuthenticatedMessage()
        {
        }
    }
}
