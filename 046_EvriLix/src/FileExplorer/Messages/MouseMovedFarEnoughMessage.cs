/*
 * Empty message class; its type alone is the signal.
 */
namespace EvriLix.FileExplorer.Messages
{
    public class MouseMovedFarEnoughMessage
    {

    }
}
