/*
 * Describes a node change: its current path, local file system entry, destination, the node
 * itself, move and rename flags, and a Usn. The protected copy constructor copies every field for
 * with-expressions.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

public record UpdateNodeRequest
{
    public required string CurrentPath;
    public required FileSystemEntry FileSystemEntry;
    public required NodeDestination NodeDestination;
    public required Node Node;
    public required bool IsMove;
    public required bool IsRename;
    public required Usn Usn;
    
    [SetsRequiredMembers]
    protected UpdateNodeRequest(UpdateNodeRequest original)
    {
        CurrentPath = original.CurrentPath;
        FileSystemEntry = original.FileSystemEntry;
        NodeDestination = original.NodeDestination;
        Node = original.Node;
        IsMove = original.IsMove;
        IsRename = original.IsRename;
        Usn = original.Usn;
    }

    public UpdateNodeRequest()
    {
    }
}
