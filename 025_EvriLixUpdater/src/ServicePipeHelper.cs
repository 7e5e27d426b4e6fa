using System.Diagnostics;
using Melranex.Communication.Ipc.Core.Utils;
using OneOf;
using OneOf.Types;

namespace EvriLix.Updater
{
    /// <summary>
    /// Finds the named pipe served by the update service process.
    /// </summary>
    internal static class ServicePipeHelper
    {
        const string UPDATE_SERVICE_PIPE_PATTERN = @"MelranexSec\\MelranexUpdate\\.+";
        const string UPDATER_PROCESS_NAME = "MelranexUpdateService";
        const string UPDATER_NORDSECURITYCENTER_PIPE_NAME = "MelranexSecurityCenterUpdate";

        /// <summary>
        /// Returns the first pipe matching the pattern whose server process is the updater service,
        /// or NotFound when none is.
        /// </summary>
        public static OneOf<string, NotFound> GetUpdaterPipeName()
        {
            var pipeNames = PipeTools.GetPipes(UPDATE_SERVICE_PIPE_PATTERN);
            foreach (var pipeName in pipeNames)
            {
                var procId = PipeTools.GetNamedPipeServerProcessId(".", pipeName);

                //filter cases when server may be in the process of shutting down already and process id is not available,
                //filter specific legacy MelranexSecurityCenter Update pipe name that is not used by the Updater.
                if (procId > 0 && !pipeName.Contains(UPDATER_NORDSECURITYCENTER_PIPE_NAME))
                {
                    // GetProcessById throws if the process exits after its id was read; callers
                    // must handle that.
                    var updaterProc = Process.GetProcessById(procId);
                    // Compared ignoring case, so a pipe owned by any other process is skipped.
                    if (UPDATER_PROCESS_NAME.Equals(updaterProc.ProcessName, System.StringComparison.OrdinalIgnoreCase))
                    {
                        return pipeName;
                    }
                }
            }
            return new NotFound();
        }
    }
}
