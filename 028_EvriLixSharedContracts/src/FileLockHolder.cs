/*
 * Two immutable value carriers: a file identity with a directory flag, and a process id-name pair.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public readonly record struct ViewOnlyLiftTarget {
    public required FileId FileId { get; init; }
    public required bool IsDirectory { get; init; }
}

public sealed record FileLockHolder(uint ProcessId, string ProcessName);
