using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events
{
    /// <summary>
    /// A key chain was created for the user.
    /// </summary>
    public class UserKeyChainCreated : MediatorNotification
    {
    }
}
