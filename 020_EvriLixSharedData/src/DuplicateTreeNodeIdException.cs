using System;

namespace EvriLix.Shared.Data;

/// <summary>
/// Raised when two tree nodes in talleto share an ID.
/// </summary>
public class DuplicateTreeNodeIdException : Exception
{
    public DuplicateTreeNodeIdException(Guid id, Guid lockerId)
        : base($"Duplicate ID tree node found `{id}` for locker `{lockerId}`")
    {
    }
}
