using System;

namespace Melranex.Communication.Ipc.Annotations.Utilities
{
    /// <summary>
    /// The IPC library's one lock, around changes to and lookups in the routers' tables.
    /// </summary>
    public static class IpcGil
    {
        private static readonly object Lock = new object();

        public static void Run(Action action)
        {
            lock (Lock)
            {
                action();
            }
        }
    }
}
