/*
 * Records a removed node together with when and how it was deleted.
 */
using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Models.V4;

public class DeletedNode
{
    public required Node Node;
    public required long DeletedAt;
    public required DeletionType DeletionType;
}
