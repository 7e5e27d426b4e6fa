using Melranex.Communication.Ipc.Data.Abstract;

namespace Melranex.Communication.UpdateService.Data.Json
{
    /// <summary>
    /// Registers the product for updates on a channel for this session.
    /// </summary>
    public class ProductRegistrationMessageV3 : JsonMessage
    {
        public string Name { get; set; }

        public string Channel { get; set; }
    }
}
