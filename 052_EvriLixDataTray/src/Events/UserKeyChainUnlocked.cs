using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events
{
    /// <summary>
    /// The user's key chain was unlocked.
    /// </summary>
    public class UserKeyChainUnlocked : MediatorNotification
    {
    }
}
