using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.MediatorMessages
{
    /// <summary>
    /// The user is signed in to the tray.
    /// </summary>
    public class UserAuthenticatedMessage : MediatorNotification
    {
    }
}
