/*
 * Lists the processes holding one file, or any of several files.
 */
namespace EvriLix.Shared.Contracts.FileSystem;

public interface IFileLockInspector
{
    IReadOnlyList<FileLockHolder> GetProcessesHoldingFile(string path);
    IReadOnlyList<FileLockHolder> GetProcessesHoldingAnyOf(IReadOnlyList<string> paths);
}
