// Stand-in for the maker's update-service library (Melranex.Communication.UpdateService), which is not in this
// repository: a JSON message of the service's pipe, written from its callers (the update clients of 025, 046 and 059) over
// the chained IPC of 043/044. Compiled into EvriLix.Library (build/parts/043_MelranexCommunicationIpc.props).
using Melranex.Communication.UpdateService.Data.Enums;
using Melranex.Communication.Ipc.Data.Abstract;

namespace Melranex.Communication.UpdateService.Data.Json
{
    /// <summary>
    /// An update that the service downloaded to Path; the product answers by setting InstallAction.
    /// </summary>
    public class UpdateDownloadedMessage : JsonMessage
    {
        public string Version { get; set; }

        public string Path { get; set; }

        public InstallAction InstallAction { get; set; }
    }
}
