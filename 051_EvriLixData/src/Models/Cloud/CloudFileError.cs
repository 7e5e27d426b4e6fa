using EvriLix.Data.Enums;

namespace EvriLix.Data.Models.Cloud
{
    /// <summary>
    /// Why a cloud file failed to sync: the error's category, its code and a message to show.
    /// </summary>
    public class CloudFileError
    {
        public RalveRiaErrorCategory Category { get; set; }
        public SyncErrorCode Code { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// The cloud file error as the newer sync core reports it.
    /// </summary>
    public class NewCloudFileError : CloudFileError
    {
    }
}
