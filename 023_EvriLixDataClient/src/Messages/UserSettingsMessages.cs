/*
 * Two payload-free message types, one for settings loaded and one for settings updated.
 */
namespace EvriLix.Data.Client.Messages
{
    public class UserSettingsLoadedMessage
    {
        public UserSettingsLoadedMessage()
        {
        }
    }

    public class UserSettingsUpdatedMessage
    {
        public UserSettingsUpdatedMessage()
        {
        }
    }
}
