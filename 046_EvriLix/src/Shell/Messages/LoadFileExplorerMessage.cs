/*
 * Carries no data, so receivers can act only on the message type.
 */
namespace EvriLix.Shell.Messages
{
    public class LoadFileExplorerMessage
    {
    }
}
