using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

/// <summary>
/// Carries out "the user said no to this delete": drop the journal mark on the
/// node's subtree and reconcile it from the remote node.
/// </summary>
internal sealed class DeclinedDeleteRestorer : IDeclinedDeleteRestorer {
  private readonly IRalveRiaJournalNodeOperations _nodeOperations;
  private readonly IOperationRequestor _requestor;
  private readonly ILogger<DeclinedDeleteRestorer> _logger;

  public DeclinedDeleteRestorer(
    IRalveRiaJournalNodeOperations nodeOperations,
    IOperationRequestor requestor,
    ILogger<DeclinedDeleteRestorer> logger) {
    _nodeOperations = nodeOperations;
    _requestor = requestor;
    _logger = logger;
  }

  public async Task Restore(Node node) {
    _logger.LogInformation(
      "Restoring `{Name}` (node {NodeId}): the user declined its delete",
      node.Name,
      node.NodeId);

    // The mark is cleared before the reconcile is requested, so the reconcile does not see the
    // subtree still marked for delete.
    await UnmarkSubtree(node).ConfigureAwait(false);
    _requestor.RequestSpecificOperation(
      new ReconcileFromRemoteInput { Node = node },
      null);
  }

  /// <summary>
  /// Clears the journal mark on the whole subtree, not just the node itself.
  /// </summary>
  private async Task UnmarkSubtree(Node node) {
    await _nodeOperations.UnmarkNode(node).ConfigureAwait(false);

    // Only folders have children to walk; a file stops the recursion after its own unmark.
    if (node.NodeType != NodeType.Folder) return;
    // Depth-first and one node at a time: each child's subtree is fully unmarked before the next
    // child is listed.
    foreach (Node child in await _nodeOperations.ListNodes(node).ConfigureAwait(false))
      await UnmarkSubtree(child).ConfigureAwait(false);
  }
}
