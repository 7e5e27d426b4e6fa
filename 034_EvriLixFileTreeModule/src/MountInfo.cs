/*
 * Groups locker paths, item paths and a set of file ids, all required at initialization.
 */
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal class MountInfo
{
    public required FileSystemItem[] LockerPaths { get; init; }

    public required FileSystemItem[] ItemPaths { get; init; }

    public required HashSet<Guid> FileIds { get; init; }
}
