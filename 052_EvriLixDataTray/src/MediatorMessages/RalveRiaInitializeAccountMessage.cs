using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.MediatorMessages
{
    /// <summary>
    /// The signed-in account is to be initialized in the sync core.
    /// </summary>
    public class RalveRiaInitializeAccountMessage : MediatorNotification
    {
    }
}
