using System;
using System.Diagnostics;
using MelranexSecurity.Communication.Ipc.Core.Utils;
using OneOf;
using OneOf.Types;

namespace EvriLix.Updater.Utility;
internal static class ServicePipeHelper
{
    private const string UPDATE_SERVICE_PIPE_PATTERN = @"MelranexSec\\MelranexUpdate\\.+";
    private const string UPDATER_PROCESS_NAME = "MelranexUpdateService";

    // Pipe names follow `MelranexSec\MelranexUpdate\<suffix>`.
    private const string UPDATER_NORDSECURITYCENTER_PIPE_NAME = "MelranexSecurityCenterUpdate";

    /// <summary>
    ///     Get updater pipe by looking at the pipe name and the pipe process id.
    /// </summary>
    /// <returns>String if found or NotFound if it was not.</returns>
    public static OneOf<string, NotFound> GetUpdaterPipeName()
    {
        // The pattern is a regular expression, so the doubled backslash matches one literal
        // backslash in the pipe name.
        var pipes = PipeTools.GetPipes(UPDATE_SERVICE_PIPE_PATTERN);
        foreach (var pipeName in pipes)
        {
            var pipeId = PipeTools.GetNamedPipeServerProcessId(".", pipeName);
            // A non-positive id means no server owns the pipe; the security center pipe shares the
            // prefix but is skipped.
            if (pipeId > 0 && !pipeName.Contains(UPDATER_NORDSECURITYCENTER_PIPE_NAME))
            {
                // Throws if the process exits between the pipe lookup and this call.
                var process = Process.GetProcessById(pipeId);
                if (UPDATER_PROCESS_NAME.Equals(process.ProcessName, StringComparison.OrdinalIgnoreCase))
                {
                    return pipeName;
                }
            }
        }
        // Returned when no pipe matches or none is owned by the update service process.
        return default(NotFound);
    }
}
