using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

/// <summary>
/// A request to add a file-system entry to the file tree: the entry, the path
/// it lands at, where in the tree it goes, and the change-journal
/// <see cref="Usn"/> it came from.
/// </summary>
public record AddNodeRequest
{
    /// <summary>
    /// Fields, not properties: the record's equality and with-copy still include them.
    /// </summary>
    public required string FullPath;
    public required FileSystemEntry FileSystemEntry;
    public required NodeDestination NodeDestination;
    public required Usn Usn;

    /// <summary>
    /// Copy constructor; it sets every required member.
    /// </summary>
    [SetsRequiredMembers]
    protected AddNodeRequest(AddNodeRequest original)
    {
        // A shallow copy: FileSystemEntry and NodeDestination are shared with the original.
        FullPath = original.FullPath;
        FileSystemEntry = original.FileSystemEntry;
        NodeDestination = original.NodeDestination;
        Usn = original.Usn;
    }
}
