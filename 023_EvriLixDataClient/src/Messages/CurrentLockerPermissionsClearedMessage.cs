/*
 * Empty message; subscribers distinguish it solely by its type.
 */
namespace EvriLix.Data.Client.Messages
{
    public class CurrentLockerPermissionsClearedMessage
    {
        public CurrentLockerPermissionsClearedMessage()
        {
        }
    }
}
