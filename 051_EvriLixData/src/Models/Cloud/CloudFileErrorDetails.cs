namespace EvriLix.Data.Models.Cloud
{
    /// <summary>
    /// The details that the cloud gives with a sync error.
    /// </summary>
    public class CloudFileErrorDetails
    {
        public string Message { get; set; }
    }
}
