using System.Collections.Generic;

namespace Melranex.Communication.Ipc.Core.Data
{
    /// <summary>
    /// One call as it passes through an interceptor chain: the routed method, its payload bytes and
    /// the "Key=Value" headers the interceptors add (session, IV, compression).
    /// </summary>
    public class IpcRequest
    {
        public string Method { get; set; }

        public byte[] Payload { get; set; } = new byte[0];

        public Dictionary<string, string> Headers { get; set; } = new Dictionary<string, string>();
    }
}
