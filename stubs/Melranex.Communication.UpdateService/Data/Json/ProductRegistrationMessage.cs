// Stand-in for the maker's update-service library (Melranex.Communication.UpdateService), which is not in this
// repository: a JSON message of the service's pipe, written from its callers (the update clients of 025, 046 and 059) over
// the chained IPC of 043/044. Compiled into EvriLix.Library (build/parts/043_MelranexCommunicationIpc.props).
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
