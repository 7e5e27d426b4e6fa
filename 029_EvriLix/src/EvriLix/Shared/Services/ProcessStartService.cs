/*
 * Starts processes through System.Diagnostics.Process. The single-string overload turns on shell
 * execute, so fileName may be a document or an address opened by its associated program.
 * Process.Start may return null when no new process starts.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Contracts;

namespace EvriLix.Shared.Services;

[ExcludeFromCodeCoverage(Justification = "It is just a wrapper of Process.Start()")]
public class ProcessStartService : IProcessStartService
{
    ///<inheritdoc/>
    public Process? StartProcess(string fileName)
    {
        return Process.Start(new ProcessStartInfo
        {
            UseShellExecute = true, FileName = fileName,
        });
    }

    ///<inheritdoc/>
    public Process? StartProcess(ProcessStartInfo info)
    {
        return Process.Start(info);
    }
}
