using Melranex.Communication.UpdateService.Data.Enums;
using Melranex.Communication.Ipc.Data.Abstract;

namespace Melranex.Communication.UpdateService.Data.Json
{
    /// <summary>
    /// An update that the service found; the product answers by setting DownloadAction.
    /// </summary>
    public class UpdateFoundMessage : JsonMessage
    {
        public string Version { get; set; }

        public DownloadAction DownloadAction { get; set; }
    }
}
