using EvriLix.Data.Enums;

namespace EvriLix.Data.Models.Cloud
{
    /// <summary>
    /// The error of a locker's sync run: its code and the files that failed.
    /// </summary>
    public class CloudError
    {
        public SyncErrorCode? ErrorCode { get; set; }
        public SimplifiedNLCloudFile[] SyncErrorFiles { get; set; }
    }
}
