using Melranex.Communication.Ipc.Data.Abstract;

namespace Melranex.Communication.UpdateService.Data.Json
{
    /// <summary>
    /// Registers the product for updates: where its update feed is, where it is installed, and how
    /// often (in minutes) the service polls the feed.
    /// </summary>
    public class ProductRegistrationMessage : JsonMessage
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public string Channel { get; set; }

        public string FeedUrl { get; set; }

        public string InstallLocation { get; set; }

        public ulong PollInterval { get; set; }
    }
}
