/*
 * Contract that resolves move info for an item, then performs that move.
 */
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal interface IForbiddenMoveActionService
{
    MoveActionInfo ResolveMoveActionInfo(FileSystemItem item);
    void PerformMoveAction(MoveActionInfo moveInfo);
}
