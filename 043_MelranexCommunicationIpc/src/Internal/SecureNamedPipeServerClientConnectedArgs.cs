using System;

namespace Melranex.Communication.Ipc.Internal
{
    /// <summary>
    /// The process behind a new pipe connection; a handler refuses it by setting AllowConnection
    /// to false.
    /// </summary>
    public class SecureNamedPipeServerClientConnectedArgs : EventArgs
    {
        public SecureNamedPipeServerClientConnectedArgs(int processId, string processName)
        {
            ProcessId = processId;
            ProcessName = processName;
        }

        public int ProcessId { get; }

        public string ProcessName { get; }

        public bool AllowConnection { get; set; } = true;
    }
}
