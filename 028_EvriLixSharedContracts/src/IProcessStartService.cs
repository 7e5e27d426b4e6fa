/*
 * Starts processes from a URI string or a ProcessStartInfo and returns the Process.
 */
using System.Diagnostics;

namespace EvriLix.Shared.Contracts;

public interface IProcessStartService
{
    Process StartProcess(string uri);

    Process StartProcess(ProcessStartInfo info);

    Process StartProcessOrThrow(ProcessStartInfo info);
}
