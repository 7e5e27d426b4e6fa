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
