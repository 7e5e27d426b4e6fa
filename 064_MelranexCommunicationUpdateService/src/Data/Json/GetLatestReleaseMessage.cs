using Melranex.Communication.Ipc.Data.Abstract;

namespace Melranex.Communication.UpdateService.Data.Json
{
    /// <summary>
    /// Asks the update service for the latest release of the product on a channel.
    /// </summary>
    public class GetLatestReleaseMessage : JsonMessage
    {
        public string Name { get; set; }

        public string Channel { get; set; }
    }
}
