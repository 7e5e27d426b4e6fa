using System.Collections.Generic;

namespace Melranex.Communication.Ipc.Core.Data
{
    /// <summary>
    /// Answer to an <see cref="IpcRequest"/>: a non-zero ErrorCode marks an error, and Response then
    /// holds its description as UTF-8 text instead of the result.
    /// </summary>
    public class IpcResponse
    {
        public int ErrorCode { get; set; }

        public byte[] Response { get; set; } = new byte[0];

        public Dictionary<string, string> Headers { get; set; } = new Dictionary<string, string>();
    }
}
