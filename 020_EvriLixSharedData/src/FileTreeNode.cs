/*
 * Models the in-memory file tree: each node links up through Parent and down through a Children
 * dictionary, and FileTreeFile adds size, checksum and byte arrays. Record copies, such as `with`
 * expressions, run the protected copy constructors.
 */
using System.Diagnostics;

namespace EvriLix.Shared.Data;

[DebuggerDisplay("\\{Node: Path = {Path}, ChildrenCount = {Children.Count}, Id = {Id}, LockerId = {LockerId}\\}")]
public record FileTreeNode
{
    public Dictionary<string, FileTreeNode> Children { get; init; } = new();
    public FileTreeNode? Parent { get; set; }
    public required string Path { get; init; }
    public required Guid Id { get; init; }
    public required Guid LockerId { get; init; }
    public required long ModTime { get; init; }
    public bool IsDeleted { get; init; }

    protected FileTreeNode(FileTreeNode node)
    {
        // A new dictionary with the same entries, so adding or removing children on a copy leaves
        // the original's map alone; the child objects themselves stay shared.
        Children = new(node.Children);
        // The copy points at the same parent, but that parent's Children still holds the original,
        // not the copy.
        Parent = node.Parent;
        Path = node.Path;
        Id = node.Id;
        LockerId = node.LockerId;
        IsDeleted = node.IsDeleted;
        ModTime = node.ModTime;
    }

    /// <summary>
    /// Clears every parent and child relation of this node: its own
    /// <see cref="Parent"/> pointer and its <see cref="Children"/>.
    /// </summary>
    public void ClearRelations()
    {
        // Only this node's side is cleared: its former parent still lists it, and each former
        // child keeps its Parent pointing here.
        Parent = null;
        Children.Clear();
    }

    public override string ToString()
        => $"{{Node: Path = {Path}, ChildrenCount = {Children.Count}, Id = {Id}, LockerId = {LockerId}}}";
}

[DebuggerDisplay("\\{File: Path = {Path}, ChildrenCount = {Children.Count}, Id = {Id}, LockerId = {LockerId}\\}")]
public record FileTreeFile : FileTreeNode
{
    public ThumbnailMetadata ThumbnailMetadata { get; init; }
    public required string Checksum { get; init; }
    public required byte[] IV { get; init; }
    public required byte[] Key { get; init; }
    public required long Size { get; init; }
    public required byte[] Tag { get; init; }
    public required Guid Url { get; init; }

    protected FileTreeFile(FileTreeFile node) : base(node)
    {
        // Fresh arrays keep a copied file's Key, IV and Tag independent of the original's buffers.
        var keyDest = new byte[node.Key.Length];
        var ivDest = new byte[node.IV.Length];
        var tagDest = new byte[node.Tag.Length];
        Array.Copy(node.Key, keyDest, node.Key.Length);
        Array.Copy(node.IV, ivDest, node.IV.Length);
        Array.Copy(node.Tag, tagDest, node.Tag.Length);

        ThumbnailMetadata = node.ThumbnailMetadata;
        Checksum = node.Checksum;
        ModTime = node.ModTime;
        Size = node.Size;
        Url = node.Url;

        Key = keyDest;
        Tag = tagDest;
        IV = ivDest;
    }

    public override string ToString()
        => $"{{File: Path = {Path}, ChildrenCount = {Children.Count}, Id = {Id}, LockerId = {LockerId}}}";
}
