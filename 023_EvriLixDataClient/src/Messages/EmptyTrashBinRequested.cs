/*
 * Request message with no parameters; its type is its meaning.
 */
namespace EvriLix.Data.Client.Messages
{
    public class EmptyTrashBinRequested
    {
        public EmptyTrashBinRequested()
        {
        }
    }
}
