// Stand-in for the maker's update-service library (Melranex.Communication.UpdateService), which is not in this
// repository: a JSON message of the service's pipe, written from its callers (the update clients of 025, 046 and 059) over
// the chained IPC of 043/044. Compiled into EvriLix.Library (build/parts/043_MelranexCommunicationIpc.props).
using Melranex.Communication.UpdateService.Data.Enums;
using Melranex.Communication.Ipc.Data.Abstract;

namespace Melranex.Communication.UpdateService.Data.Json
{
    /// <summary>
    /// An update that the service found (its installer's Path, and the release's Title and Description); the product answers by setting DownloadAction.
    /// </summary>
    public class UpdateFoundMessage : JsonMessage
    {
        public string Version { get; set; }

        public string Path { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public DownloadAction DownloadAction { get; set; }
    }
}
