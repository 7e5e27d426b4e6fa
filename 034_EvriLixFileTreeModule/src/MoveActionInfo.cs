/*
 * Describes a move: the original node, whether it is a directory, and previous and new paths,
 * which stay settable.
 */
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal class MoveActionInfo
{
    public required FileTreeNode OriginalNode { get; init; }

    public required bool IsDirectory { get; init; }

    public required string PreviousPath { get; set; }

    public required string NewPath { get; set; }
}
