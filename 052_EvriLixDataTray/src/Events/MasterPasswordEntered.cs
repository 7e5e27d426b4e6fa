using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events
{
    /// <summary>
    /// The user entered the master password and the key chain is unlocked.
    /// </summary>
    public class MasterPasswordEntered : MediatorNotification
    {
    }
}
