/*
 * Request message without parameters; only its type matters.
 */
namespace EvriLix.Data.Client.Messages
{
    public class RestoreAllRequested
    {
        public RestoreAllRequested()
        {
        }
    }
}
