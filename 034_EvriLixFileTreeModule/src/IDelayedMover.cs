/*
 * Contract for moving items, given old and new path pairs keyed by Guid.
 */
namespace EvriLix.FileTreeModule;

internal interface IDelayedMover
{
    Task Move(Dictionary<Guid,(string oldPath, string newPath)> moves);
}
