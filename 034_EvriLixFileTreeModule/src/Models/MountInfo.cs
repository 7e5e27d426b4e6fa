using System;
using System.Collections.Generic;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule.Models;

/// <summary>
/// Helper class that returns all relevant information from already mounted items.
/// It is designed to be used with iterator methods.
/// </summary>
internal class MountInfo
{
    /// <summary>
    /// Locker-level entries and item-level entries are kept in separate arrays, so callers can
    /// iterate either without filtering by kind.
    /// </summary>
    public required FileSystemItem[] LockerPaths { get; init; }
    public required FileSystemItem[] ItemPaths { get; init; }
    public required HashSet<Guid> FileIds { get; init; }
}
