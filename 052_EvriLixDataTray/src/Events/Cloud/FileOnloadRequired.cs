using System;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Cloud
{
    /// <summary>
    /// These files of a locker should be brought back from the cloud; the callback, if any, gets the
    /// onload's result.
    /// </summary>
    public class FileOnloadRequired : MediatorNotification
    {
        public Guid LockerId { get; }
        public RalveRiaFileInfo[] Files { get; }
        public Action<RalveRiaSyncResult> Callback { get; }

        public FileOnloadRequired(Guid lockerId, RalveRiaFileInfo[] files, Action<RalveRiaSyncResult> callback = null)
        {
            LockerId = lockerId;
            Files = files;
            Callback = callback;
        }
    }
}
