/*
 * Pairs a removed node with its deletion time value and deletion type.
 */
namespace EvriLix.Shared.Data;

public class DeletedNode
{
    public required Node Node;

    public required long DeletedAt;

    public required DeletionType DeletionType;
}
