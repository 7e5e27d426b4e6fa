/*
 * Marks a tree node as a directory without adding members; copies go through the base copy
 * constructor, and its display strings say Dir.
 */
using System.Diagnostics;

namespace EvriLix.Shared.Data;

[DebuggerDisplay("\\{Dir: Path = {Path}, ChildrenCount = {Children.Count}, Id = {Id}, LockerId = {LockerId}\\}")]
public record FileTreeDirectory : FileTreeNode
{
    protected FileTreeDirectory(FileTreeDirectory node) : base(node) { }

    public override string ToString()
        => $"{{Dir: Path = {Path}, ChildrenCount = {Children.Count}, Id = {Id}, LockerId = {LockerId}}}";
}
