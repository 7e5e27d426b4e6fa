using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events
{
    /// <summary>
    /// The tray application is asked to exit, and to start again when Restart is set.
    /// </summary>
    public class TrayAppExitRequested : MediatorNotification
    {
        public bool Restart { get; set; }
    }
}
