using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Melranex.Communication.Ipc.Core.Utils
{
    /// <summary>
    /// The pipes of this machine, and who is on the other end of one: the process id (Windows:
    /// GetNamedPipeClientProcessId/GetNamedPipeServerProcessId; elsewhere the socket's peer
    /// credentials) and its image path.
    /// </summary>
    public static class PipeTools
    {
        private const int SolSocket = 1;
        private const int SoPeerCred = 17;
        private const uint ProcessQueryLimitedInformation = 0x1000;

        /// <summary>
        /// Names of the pipes whose whole name matches the regular expression.
        /// </summary>
        public static IEnumerable<string> GetPipes(string pattern)
        {
            var names = OperatingSystem.IsWindows()
                ? Directory.GetFiles(@"\\.\pipe\").Select(path => path.Substring(@"\\.\pipe\".Length))
                : Directory.GetFiles(Path.GetTempPath(), "CoreFxPipe_*").Select(path => Path.GetFileName(path).Substring("CoreFxPipe_".Length));
            var regex = new Regex("^(?:" + pattern + ")$");
            return names.Where(name => regex.IsMatch(name)).ToList();
        }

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

            return GetPeerProcessId(handle);
        }

        /// <summary>
        /// Connects to the pipe to learn its server's process id; zero when nobody answers.
        /// </summary>
        public static int GetNamedPipeServerProcessId(string serverName, string pipeName)
        {
            try
            {
                using (var client = new NamedPipeClientStream(serverName, pipeName, PipeDirection.InOut))
                {
                    client.Connect(500);
                    var handle = client.SafePipeHandle.DangerousGetHandle();
                    if (OperatingSystem.IsWindows())
                    {
                        return GetNamedPipeServerProcessId(handle, out var processId) ? (int)processId : 0;
                    }

                    return GetPeerProcessId(handle);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is TimeoutException || ex is UnauthorizedAccessException)
            {
                return 0;
            }
        }

        private static int GetPeerProcessId(IntPtr socket)
        {
            var credentials = new int[3];
            var length = sizeof(int) * 3;
            return getsockopt((int)socket, SolSocket, SoPeerCred, credentials, ref length) == 0 ? credentials[0] : 0;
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
        private static extern bool GetNamedPipeServerProcessId(IntPtr pipe, out uint serverProcessId);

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
