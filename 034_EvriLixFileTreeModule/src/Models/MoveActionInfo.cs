using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule.Models;

/// <summary>
/// Holds information about the move action taken after a partitially-sourced directory operation.
/// </summary>
internal class MoveActionInfo
{
    /// <summary>
    /// The actual file or directory that the move operation will take place.
    /// </summary>
    public required FileTreeNode OriginalNode { get; init; }

    /// <summary>
    /// Determines if the original node is a folder.
    /// </summary>
    public required bool IsDirectory { get; init; }

    /// <summary>
    /// Contains the previous path of the item before performing the move action.
    /// It's recommended to call <see cref="FileSystemItem.FixupPath{T}" /> method before setting to this property.
    /// </summary>
    public required string PreviousPath { get; set; } // recommended to FixupPath.

    /// <summary>
    /// Contains the new path of the item after performing the move action.
    /// It's recommended to call <see cref="FileSystemItem.FixupPath{T}" /> method before setting to this property.
    /// </summary>
    public required string NewPath { get; set; } // recommended to FixupPath.
}
