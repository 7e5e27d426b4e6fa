using EvriLix.Shared.Core.Helpers;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

/// <summary>
/// Shared identity policy for the local (virtual) file system.
///
/// <para>The local placeholder/journal identity is <b>decoupled</b> from the remote
/// name. A file/folder whose <b>remote</b> name fails the virtual-driver
/// shell-acting rules (which reject trailing dot/whitespace and Windows shell-control
/// names such as <c>con</c>/<c>prn</c>/<c>nul</c>/<c>aux</c>) still has a local
/// identity. Instead the local <i>display</i> name is sanitized via
/// <see cref="PathSanitizer"/>, while the remote/cloud name is untouched.</para>
/// </summary>
internal static class LocalName
{
    /// <summary>
    /// The <b>deterministic</b> local file name for an existing remote-derived node,
    /// derived from the persisted remote name.
    /// </summary>
    public static string ForNode(Node node)
    {
        return node.NodeType == NodeType.Directory
            ? PathSanitizer.SanitizeDir(node.Name)
            : PathSanitizer.SanitizeFile(node.Name);
    }

    /// <summary>
    /// The local file name to present to the OS when a remote replica is first
    /// materialized into the local store. Shell-acting remote names (e.g. a
    /// trailing-dot file) that a virtual driver rejects are projected to a
    /// compatible local name instead of being dropped.
    /// See <see cref="PathSanitizer.NeutralizeTrailingDotOrSpace"/>.
    /// </summary>
    public static string ForNewReplica(Node node)
    {
        return ForNewReplica(node.Name, node.NodeType);
    }

    /// <summary>
    /// Name+type overload for a remote replica's local name, for callers that hold
    /// the remote segment but not a full <see cref="Node"/>. Identical to the
    /// <see cref="Node"/> overload for that name/type.
    /// </summary>
    public static string ForNewReplica(string remoteLeaf, NodeType type)
    {
        // Directories and files go through different sanitizers, so the same remote leaf can
        // produce different local names depending on the node type.
        var sanitized = type == NodeType.Directory
            ? PathSanitizer.SanitizeDir(remoteLeaf)
            : PathSanitizer.SanitizeFile(remoteLeaf);

        // Shell-acting names are neutralized before the trailing dot or space is, so a name
        // changed by that step still ends without a trailing dot or space. Only this path applies
        // the two steps, so a new replica's name can differ from ForNode for the same node.
        return PathSanitizer.NeutralizeTrailingDotOrSpace(
            PathSanitizer.NeutralizeShellActingName(sanitized));
    }

    /// <summary>
    /// True when <paramref name="localFileName"/> diverges from
    /// <paramref name="node"/>'s deterministic local projection under
    /// <see cref="ForNode"/>.
    /// </summary>
    public static bool DivergesFrom(string localFileName, Node node, StringComparison comparison)
    {
        // Compares against ForNode, not ForNewReplica, so a replica named with the neutralizing
        // steps can report divergence even though it was materialized correctly. The caller's
        // comparison decides whether case-only differences count.
        return !string.Equals(localFileName, ForNode(node), comparison);
    }
}
