/*
 * One path found in only one export, with its node's id and type.
 */
using EvriLix.Shared.Data;
using EvriLix.Shared.Services.ExportedTreeCompare;

namespace EvriLix.Shared;

public record TreeDiffItem(string Path, TreeDiffStatus Status, Guid NodeId, NodeType NodeType);
