using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.MediatorMessages
{
    /// <summary>
    /// The user's key chain was cleared from this computer.
    /// </summary>
    public class KeyChainClearedMessage : MediatorNotification
    {
    }
}
