using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

/// <summary>
/// The engine's side of <see cref="DeleteConsentRegistry"/>: a delete is held while the user is
/// asked, and the user's answer is looked up by file id.
/// </summary>
internal interface IDeleteConsentHolder {
  bool TryHold(HeldDeleteRequest request);

  ConsentDecision? DecisionFor(FileId fileId);

  void ConsumeDecision(FileId fileId);
}

/// <summary>The user's parked answer to a held delete.</summary>
internal enum ConsentDecision {
  Confirmed,
  Refused
}

/// <summary>What the engine hands over when it holds a delete for the user's answer.</summary>
internal record HeldDeleteRequest {
  public required FileId FileId { get; init; }
  public required string Name { get; init; }
  public required bool IsDirectory { get; init; }
  public required HeldDeleteQuestion Question { get; init; }
  public required int NodesDestroyed { get; init; }
  public required ReplicaAbsence Absence { get; init; }
}
