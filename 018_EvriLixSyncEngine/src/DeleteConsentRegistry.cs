using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using ObservableCollections;
using R3;

namespace EvriLix.SyncEngine;

/// <summary>
/// Deletes the engine could not answer for: the delete is held while the user
/// is asked. Registered as a singleton; the host subscribes to
/// <see cref="Answered"/> so its handling does not depend on any window being
/// open.
/// </summary>
/// <remarks>
/// Answers are also parked per file so the engine's own retry of a delete the
/// user already answered can be honoured without asking again. Parked rather
/// than consumed because the retry may never arrive.
/// </remarks>
internal class DeleteConsentRegistry : IDeleteConsentRegistry, IDeleteConsentHolder {
  private readonly ILogger<DeleteConsentRegistry> _logger;

  // Dictionaries because a delivery can be re-sent while it is still awaiting
  // an answer, and because the engine looks up the user's answer by file id
  // rather than by the id the request was held under.
  private readonly ObservableDictionary<Guid, HeldDelete> _held = [];
  private readonly Dictionary<Guid, HeldDeleteRequest> _requests = [];
  private readonly Dictionary<FileId, Guid> _byFileId = [];
  private readonly Dictionary<FileId, ConsentDecision> _answers = [];
  private readonly Subject<DeleteConsentAnswer> _answered = new();
  private readonly Lock _gate = new();

  public DeleteConsentRegistry(ILogger<DeleteConsentRegistry> logger) {
    _logger = logger;
  }

  /// <summary>The pending deletes.</summary>
  public IReadOnlyObservableDictionary<Guid, HeldDelete> Held => _held;

  /// <summary>
  /// One point-in-time copy of the pending deletes; empty when none are pending.
  /// </summary>
  public IReadOnlyList<HeldDelete> HeldSnapshot() {
    // Copied under the lock so the caller gets a consistent set even while holds are added or
    // answered.
    lock (_gate) return Held.Values.ToArray();
  }

  /// <summary>One per answer — fires whether or not the dialog is still around.</summary>
  public Observable<DeleteConsentAnswer> Answered => _answered;

  /// <returns>
  /// False when the file already has a pending delete, so the user is not
  /// shown the same question twice.
  /// </returns>
  public bool TryHold(HeldDeleteRequest request) {
    lock (_gate) {
      // One pending question per file; a re-sent delivery for a file already held is refused here.
      if (_byFileId.ContainsKey(request.FileId)) return false;

      // A fresh id per hold, so an answer to an earlier, already settled hold of the same file
      // cannot settle this one.
      Guid id = Guid.NewGuid();
      _byFileId[request.FileId] = id;
      _requests[id] = request;
      _held[id] = new HeldDelete {
        Id = id,
        FileId = request.FileId,
        Name = request.Name,
        IsDirectory = request.IsDirectory,
        Question = request.Question,
        NodesDestroyed = request.NodesDestroyed,
        Absence = request.Absence
      };
      _logger.LogInformation("Holding a delete for `{FileId}` pending the user's answer", request.FileId);
      return true;
    }
  }

  public void Confirm(Guid id) => Answer(id, confirmed: true);

  public void Decline(Guid id) => Answer(id, confirmed: false);

  /// <summary>The parked decision, or null when the user has not answered
  /// this delete.</summary>
  public ConsentDecision? DecisionFor(FileId fileId) {
    lock (_gate) return _answers.TryGetValue(fileId, out ConsentDecision decision)
      ? decision
      : null;
  }

  public void ConsumeDecision(FileId fileId) {
    lock (_gate) _answers.Remove(fileId);
  }

  private void Answer(Guid id, bool confirmed) {
    DeleteConsentAnswer answer;
    lock (_gate) {
      // An unknown or already answered id is ignored, so a second click or a late answer does
      // nothing.
      if (!_held.TryGetValue(id, out HeldDelete held)) return;
      if (!_requests.Remove(id, out HeldDeleteRequest request)) return;

      _held.Remove(id);
      _byFileId.Remove(request.FileId);
      // The decision is parked by file id and stays until ConsumeDecision removes it; a later
      // answer for the same file overwrites it.
      _answers[request.FileId] = confirmed ? ConsentDecision.Confirmed : ConsentDecision.Refused;
      answer = new DeleteConsentAnswer { Held = held, Confirmed = confirmed };
      _logger.LogInformation(
        "Delete for `{FileId}` {Answer} by the user",
        request.FileId,
        confirmed ? "confirmed" : "declined");
    }
    // Raised outside the lock so subscribers can call back into the registry without deadlocking.
    _answered.OnNext(answer);
  }
}
