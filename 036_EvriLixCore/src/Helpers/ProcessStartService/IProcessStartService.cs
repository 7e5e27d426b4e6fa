using System.Collections.Generic;
using System.Diagnostics;

namespace EvriLix.Core.Helpers.ProcessStartService
{
    /// <summary>
    /// Opens files and links in the programs that take them, and keeps track of the programs that
    /// it started for a locker's files, so a locker is not closed under them.
    /// </summary>
    public interface IProcessStartService
    {
        Process StartProcess(string fileName, string lockerPath = null, string arguments = "", bool useShellExecute = true);

        /// <summary>
        /// Whether a program that was started for a file of this locker (of any locker when null)
        /// still runs.
        /// </summary>
        bool AnyRunning(string lockerPath = null);

        IEnumerable<Process> GetRunningProcesses();
    }
}
