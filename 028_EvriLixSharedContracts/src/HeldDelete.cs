using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// A delete the engine holds until the user answers <see cref="Question"/>; answered by <see cref="Id"/>.
/// </summary>
public record HeldDelete
{
    public required Guid Id { get; init; }
    public required FileId FileId { get; init; }
    public required string Name { get; init; }
    public required bool IsDirectory { get; init; }
    public required HeldDeleteQuestion Question { get; init; }
    /// <summary>How many nodes the delete would destroy, the root included.</summary>
    public required int NodesDestroyed { get; init; }
    public required ReplicaAbsence Absence { get; init; }
}

/// <summary>The user's answer to one held delete.</summary>
public record DeleteConsentAnswer
{
    public required HeldDelete Held { get; init; }
    public required bool Confirmed { get; init; }
}
