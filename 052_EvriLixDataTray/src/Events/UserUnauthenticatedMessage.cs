using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events
{
    /// <summary>
    /// The user is no longer signed in to the tray.
    /// </summary>
    public class UserUnauthenticatedMessage : MediatorNotification
    {
    }
}
