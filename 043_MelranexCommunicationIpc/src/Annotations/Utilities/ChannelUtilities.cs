using System;
using System.Collections.Concurrent;
using System.IO;
using Melranex.Communication.Ipc.Annotations.Utilities.PipesWatcher;

namespace Melranex.Communication.Ipc.Annotations.Utilities
{
    /// <summary>
    /// Which IPC channels (named pipes) exist on this machine, and the channels this process
    /// serves itself.
    /// </summary>
    public static class ChannelUtilities
    {
        private static readonly ConcurrentDictionary<string, bool> SelfChannels = new ConcurrentDictionary<string, bool>();

        public static event Action<PipeChangeType, string> OnChannelChanged;

        public static bool Exists(string channelName)
        {
            if (string.IsNullOrEmpty(channelName))
            {
                return false;
            }

            if (SelfChannels.ContainsKey(channelName))
            {
                return true;
            }

            // Windows lists pipes under \\.\pipe\; elsewhere .NET serves a pipe as a socket file
            // in the temp folder, with '/' in the name replaced as the pipe transport does.
            return OperatingSystem.IsWindows()
                ? Array.Exists(Directory.GetFiles(@"\\.\pipe\", IpcOptions.Instance.PipesPattern), p => string.Equals(p, @"\\.\pipe\" + channelName, StringComparison.OrdinalIgnoreCase))
                : File.Exists(Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + channelName.Replace('/', '_')));
        }

        public static void SelfAddChannel(string channelName)
        {
            SelfChannels[channelName] = true;
            OnChannelChanged?.Invoke(PipeChangeType.Created, channelName);
        }

        public static void SelfRemoveChannel(string channelName)
        {
            if (SelfChannels.TryRemove(channelName, out _))
            {
                OnChannelChanged?.Invoke(PipeChangeType.Closed, channelName);
            }
        }
    }
}
