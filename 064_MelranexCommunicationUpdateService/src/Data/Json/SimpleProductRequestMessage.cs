using Melranex.Communication.Ipc.Data.Abstract;

namespace Melranex.Communication.UpdateService.Data.Json
{
    /// <summary>
    /// Names the product and its running version (the heartbeat).
    /// </summary>
    public class SimpleProductRequestMessage : JsonMessage
    {
        public string Name { get; set; }

        public string Version { get; set; }
    }
}
