/*
 * Empty message type within the Loading messages namespace.
 */
namespace EvriLix.Data.Client.Messages.Loading
{
    public class LoadingScreenActivatedMessage
    {
        public LoadingScreenActivatedMessage()
        {
        }
    }
}
