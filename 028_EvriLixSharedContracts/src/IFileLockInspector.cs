/*
 * Declares lookups of the processes holding a file open, by path, by an open handle, or across
 * several paths at once.
 */
using System.Runtime.InteropServices;

namespace EvriLix.Shared.Contracts;

public interface IFileLockInspector
{
    IReadOnlyList<FileLockHolder> GetProcessesHoldingFile(string path);

    IReadOnlyList<FileLockHolder> GetProcessesHoldingFile(SafeHandle fileHandle);

    IReadOnlyList<FileLockHolder> GetProcessesHoldingAnyOf(IReadOnlyList<string> paths);
}
