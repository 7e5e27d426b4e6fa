using System;
using System.ComponentModel;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Text;

namespace Melranex.Communication.Ipc.Utils
{
    /// <summary>
    /// Who is on the other end of a server pipe: the client's process id (Windows:
    /// GetNamedPipeClientProcessId; elsewhere the socket's peer credentials) and its image path.
    /// </summary>
    public static class PipeTools
    {
        private const int SolSocket = 1;
        private const int SoPeerCred = 17;
        private const uint ProcessQueryLimitedInformation = 0x1000;

        /// <summary>
        /// Zero when the client cannot be identified.
        /// </summary>
        public static int GetNamedPipeClientProcessId(NamedPipeServerStream pipeStream)
        {
            var handle = pipeStream.SafePipeHandle.DangerousGetHandle();
            if (OperatingSystem.IsWindows())
            {
                return GetNamedPipeClientProcessId(handle, out var processId) ? (int)processId : 0;
            }

            var credentials = new int[3];
            var length = sizeof(int) * 3;
            return getsockopt((int)handle, SolSocket, SoPeerCred, credentials, ref length) == 0 ? credentials[0] : 0;
        }

        public static string QueryFullProcessImageName(int processId)
        {
            if (!OperatingSystem.IsWindows())
            {
                throw new PlatformNotSupportedException();
            }

            var process = OpenProcess(ProcessQueryLimitedInformation, false, (uint)processId);
            if (process == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            try
            {
                var buffer = new StringBuilder(1024);
                var size = buffer.Capacity;
                if (!QueryFullProcessImageName(process, 0, buffer, ref size))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                return buffer.ToString(0, size);
            }
            finally
            {
                CloseHandle(process);
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetNamedPipeClientProcessId(IntPtr pipe, out uint clientProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(uint desiredAccess, bool inheritHandle, uint processId);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "QueryFullProcessImageNameW")]
        private static extern bool QueryFullProcessImageName(IntPtr process, int flags, StringBuilder exeName, ref int size);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("libc", SetLastError = true)]
        private static extern int getsockopt(int socket, int level, int optionName, int[] optionValue, ref int optionLength);
    }
}
