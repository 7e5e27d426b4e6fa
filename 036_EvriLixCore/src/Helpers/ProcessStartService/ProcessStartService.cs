using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using EvriLix.Core.Functional.Helpers;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Core.Helpers.ProcessStartService
{
    /// <summary>
    /// Starts programs through <see cref="ProcessStartHelper"/> and remembers each one with the
    /// locker it was started for, until it exits.
    /// </summary>
    [AppScope(Scope.Singleton, true)]
    public class ProcessStartService : IProcessStartService
    {
        private readonly List<(Process Process, string LockerPath)> _started = new List<(Process, string)>();

        public Process StartProcess(string fileName, string lockerPath = null, string arguments = "", bool useShellExecute = true)
        {
            var process = ProcessStartHelper.StartProcess(fileName, arguments, useShellExecute);
            if (process != null)
            {
                lock (_started)
                {
                    _started.Add((process, lockerPath));
                }
            }

            return process;
        }

        public bool AnyRunning(string lockerPath = null)
        {
            return GetRunning(lockerPath).Any();
        }

        public IEnumerable<Process> GetRunningProcesses()
        {
            return GetRunning(null);
        }

        private Process[] GetRunning(string lockerPath)
        {
            lock (_started)
            {
                _started.RemoveAll(started => HasExited(started.Process));
                return _started
                    .Where(started => lockerPath == null || string.Equals(started.LockerPath, lockerPath, StringComparison.OrdinalIgnoreCase))
                    .Select(started => started.Process)
                    .ToArray();
            }
        }

        private static bool HasExited(Process process)
        {
            try
            {
                return process.HasExited;
            }
            catch (InvalidOperationException)
            {
                // The process was started through the shell and handed to a program that already
                // ran, so there is no process of its own to watch.
                return true;
            }
        }
    }
}
