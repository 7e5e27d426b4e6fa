using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Cloud
{
    /// <summary>
    /// Files of the trash bin are to be restored to their lockers.
    /// </summary>
    public class FileRestoreRequired : MediatorNotification
    {
        public RestoreFilesRequest[] FilesToRestore { get; set; }
    }
}
