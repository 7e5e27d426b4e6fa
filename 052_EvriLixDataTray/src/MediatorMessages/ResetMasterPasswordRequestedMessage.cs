using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.MediatorMessages
{
    /// <summary>
    /// The user asked to reset the master password: the auth chain shows the reset screen next.
    /// </summary>
    public class ResetMasterPasswordRequestedMessage : MediatorNotification
    {
    }
}
