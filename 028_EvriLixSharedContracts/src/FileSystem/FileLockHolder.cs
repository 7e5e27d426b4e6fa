namespace EvriLix.Shared.Contracts.FileSystem;

/// <summary>
/// One external process holding a file.
/// </summary>
/// <param name="ProcessId">
/// PID of the holding process.
/// </param>
/// <param name="ProcessName">
/// Name of the holding process.
/// </param>
public sealed record FileLockHolder(uint ProcessId, string ProcessName);
