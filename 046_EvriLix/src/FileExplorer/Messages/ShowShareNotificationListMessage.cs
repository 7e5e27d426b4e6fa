/*
 * Memberless message; the type by itself is all it conveys.
 */
using EvriLix.Data.Contracts;

namespace EvriLix.FileExplorer.Messages
{
    public class ShowShareNotificationListMessage
    {
    }
}
