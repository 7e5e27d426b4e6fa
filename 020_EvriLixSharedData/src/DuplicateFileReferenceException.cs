/*
 * Builds an exception whose message lists each group of conflicting file nodes, showing each
 * node's ID and locker ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvriLix.Shared.Data;

public class DuplicateFileReferenceException : Exception
{
    public DuplicateFileReferenceException(IEnumerable<FileTreeFile[]> conflictingNodes)
        : base($"Duplicate file references found:\n{ConstructErrorMessage(conflictingNodes)}")
    {
    }

    private static string ConstructErrorMessage(IEnumerable<FileTreeFile[]> conflictingNodes)
    {
        // Groups are joined by newlines and nodes within a group by "; ", so two groups give two
        // lines.
        return string.Join('\n',
            conflictingNodes.Select(c => $"Conflicting nodes: {string.Join("; ", c.Select(m => $"Node `{m.Id}` for locker `{m.LockerId}`"))}"));
    }
}
