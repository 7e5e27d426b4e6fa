/*
 * Marker message with no declared members; the default constructor creates it.
 */
namespace EvriLix.Data.Client.Messages
{
    public class CloseEnterMpViewModelMessage
    {
    }
}
