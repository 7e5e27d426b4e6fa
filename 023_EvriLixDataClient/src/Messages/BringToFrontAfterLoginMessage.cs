/*
 * No data beyond its type; an empty constructor creates it.
 */
namespace EvriLix.Data.Client.Messages
{
    public class BringToFrontAfterLoginMessage
    {
        public BringToFrontAfterLoginMessage()
        {
        }
    }
}
