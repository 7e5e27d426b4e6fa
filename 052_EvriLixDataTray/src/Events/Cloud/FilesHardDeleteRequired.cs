using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Cloud
{
    /// <summary>
    /// Files of the trash bin are to be deleted for good; NotifyUser is false for the silent purge
    /// of expired files.
    /// </summary>
    public class FilesHardDeleteRequired : MediatorNotification
    {
        public HardDeleteFilesRequest[] FilesToHardDelete { get; set; }

        public bool NotifyUser { get; set; }
    }
}
