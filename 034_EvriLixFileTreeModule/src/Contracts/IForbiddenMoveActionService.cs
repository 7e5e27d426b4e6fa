using EvriLix.FileTreeModule.Models;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule.Contracts;

/// <summary>
/// Holds common methods used to handle forbidden move operations
/// </summary>
internal interface IForbiddenMoveActionService
{
    /// <summary>
    /// Constructs a <see cref="MoveActionInfo"/> instance based on the forbidden move and provided node.
    /// </summary>
    /// <param name="item">The item involved in the forbidden move operation.</param>
    /// <returns>Returns a <see cref="MoveActionInfo"/> instance containing all the required information to determine the move action applicable for the provided node</returns>
    MoveActionInfo ResolveMoveActionInfo(FileSystemItem item);

    /// <summary>
    /// Performs a move operation depending on what the <see cref="MoveActionInfo"/> specifies.
    /// </summary>
    /// <param name="moveInfo">The <see cref="MoveActionInfo"/> instance containing all information necessary to determine the desired action.</param>
    void PerformMoveAction(MoveActionInfo moveInfo);
}
