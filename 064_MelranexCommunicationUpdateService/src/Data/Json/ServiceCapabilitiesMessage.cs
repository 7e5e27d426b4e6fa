using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Melranex.Communication.Ipc.Data.Abstract;

namespace Melranex.Communication.UpdateService.Data.Json
{
    /// <summary>
    /// The update service's version and the kinds of update it can run.
    /// </summary>
    public class ServiceCapabilitiesMessage : JsonMessage
    {
        [JsonConverter(typeof(VersionConverter))]
        public Version Version { get; set; }

        public bool InteractiveUpdate { get; set; }

        public bool BackgroundUpdate { get; set; }

        public bool SilentUpdate { get; set; }

        public bool PostponeTillReboot { get; set; }
    }
}
