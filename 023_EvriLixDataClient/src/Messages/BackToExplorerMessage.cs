/*
 * Has no members, so subscribers react to its type alone.
 */
namespace EvriLix.Data.Client.Messages
{
    public class BackToExplorerMessage
    {
        public BackToExplorerMessage()
        {
        }
    }
}
