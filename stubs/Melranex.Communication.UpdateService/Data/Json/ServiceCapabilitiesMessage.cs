// Stand-in for the maker's update-service library (Melranex.Communication.UpdateService), which is not in this
// repository: a JSON message of the service's pipe, written from its callers (the update clients of 025, 046 and 059) over
// the chained IPC of 043/044. Compiled into EvriLix.Library (build/parts/043_MelranexCommunicationIpc.props).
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
