/*
 * Builds an exception whose message lists, for each duplicated path, every node claiming it with
 * its node ID and locker ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvriLix.Shared.Data;

public class DuplicatePathTreeNodeException : Exception
{
    public DuplicatePathTreeNodeException(IEnumerable<(string path, FileTreeNode[] nodes)> conflictingNodes)
        : base($"Conflicting file paths found:\n{ConstructErrorMessage(conflictingNodes)}")
    {
    }

    private static string ConstructErrorMessage(IEnumerable<(string path, FileTreeNode[] nodes)> conflictingNodes)
    {
        // One line per path; nodes on a line are joined by "; ", e.g. two nodes give "Node `a`
        // ...; Node `b` ...".
        return string.Join('\n',
            conflictingNodes.Select(c => $"Conflicting nodes for path `{c.path}`: {string.Join("; ", c.nodes.Select(m => $"Node `{m.Id}` for locker `{m.LockerId}`"))}"));
    }
}
