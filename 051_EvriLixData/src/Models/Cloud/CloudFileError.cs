using EvriLix.Data.Enums;

namespace EvriLix.Data.Models.Cloud
{
    /// <summary>
    /// Why a cloud file failed to sync: the error's category, the core's numeric code and a message to show.
    /// </summary>
    public class CloudFileError
    {
        public ErrorCategoryEnum Category { get; set; }
        public int Code { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// The cloud file error as the newer sync core reports it.
    /// </summary>
    public class NewCloudFileError : CloudFileError
    {
    }
}
