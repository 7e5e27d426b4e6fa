using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.MediatorMessages
{
    /// <summary>
    /// The user's access token was deleted: the session has ended.
    /// </summary>
    public class AccessTokenDeletedMessage : MediatorNotification
    {
    }
}
