using System;
using System.Collections.Generic;
using System.Collections.Immutable;

using EvriLix.Shared.Data;

using ObservableCollections;

using R3;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// Read-mostly view onto the engine’s in-memory delete-consent registry. Held questions are rebuilt from
/// durable local facts when needed; only the active prompt remains in memory.
/// </summary>
public interface IDeleteConsentRegistry
{
    /// <summary>
    /// Held deletes keyed by id; Confirm and Decline answer them by that same key.
    /// </summary>
    IReadOnlyObservableDictionary<Guid, HeldDelete> Held { get; }

    /// <summary>
    /// Snapshot of the current Held set, used at activation time to detect
    /// questions a process stopped raising between sessions.
    /// Order is not contractual — callers presort before persisting.
    /// </summary>
    IReadOnlyList<HeldDelete> HeldSnapshot();

    /// <summary>
    /// The outcome is published on Answered.
    /// </summary>
    void Confirm(Guid id);

    void Decline(Guid id);

    Observable<DeleteConsentAnswer> Answered { get; }
}
