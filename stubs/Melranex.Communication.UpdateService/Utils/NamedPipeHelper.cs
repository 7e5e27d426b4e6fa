// Stand-in for the maker's update-service library (Melranex.Communication.UpdateService), which is not in this
// repository: the names of the service's pipes, written from its callers (the update clients of 025, 046 and 059) over
// the chained IPC of 043/044. Compiled into EvriLix.Library (build/parts/043_MelranexCommunicationIpc.props).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Melranex.Communication.Ipc.Core.Utils;

namespace Melranex.Communication.UpdateService.Utils
{
    /// <summary>
    /// Finds the update service's pipe among this machine's pipes by the process that serves it.
    /// </summary>
    public static class NamedPipeHelper
    {
        /// <summary>
        /// The first pipe named MelranexSec\MelranexUpdate\... whose server process's image or process name
        /// is one of the given names; null when there is none.
        /// </summary>
        public static string FindPipeToConnect(string[] processNames)
        {
            foreach (string pipe in PipeTools.GetPipes(@"MelranexSec\\MelranexUpdate\\.+"))
            {
                int pid = PipeTools.GetNamedPipeServerProcessId(".", pipe);
                if (pid == 0)
                {
                    continue;
                }

                var process = Process.GetProcessById(pid);
                string imageName = null;
                // MainModule can throw for a process this one may not inspect; then only ProcessName is compared.
                try
                {
                    imageName = Path.GetFileNameWithoutExtension(process.MainModule.FileName);
                }
                catch (Exception)
                {
                }

                if (processNames.Any(pn => string.Equals(pn, imageName, StringComparison.InvariantCultureIgnoreCase)
                    || string.Equals(pn, process.ProcessName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    return pipe;
                }
            }

            return null;
        }
    }
}
