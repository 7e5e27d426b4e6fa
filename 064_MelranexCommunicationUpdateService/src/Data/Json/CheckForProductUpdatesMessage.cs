using Melranex.Communication.Ipc.Data.Abstract;

namespace Melranex.Communication.UpdateService.Data.Json
{
    /// <summary>
    /// Asks the update service to look for an update of the product now.
    /// </summary>
    public class CheckForProductUpdatesMessage : JsonMessage
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public string Channel { get; set; }

        public bool IsManual { get; set; }
    }
}
