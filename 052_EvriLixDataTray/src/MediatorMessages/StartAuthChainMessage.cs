using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.MediatorMessages
{
    /// <summary>
    /// The sign-in chain is to run (again) from its first step.
    /// </summary>
    public class StartAuthChainMessage : MediatorNotification
    {
    }
}
