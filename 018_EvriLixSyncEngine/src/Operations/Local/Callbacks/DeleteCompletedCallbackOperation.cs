/*
 * Handles the notice that a local delete of a synced item has finished, and passes it to the
 * DeleteCoalescer for the remote side. StartImpl builds a NodeReference from the identity's
 * JournalId and Sequence. It skips excluded names and paths that the path provider reports as in
 * the root. Otherwise it awaits Enqueue with the reference, node id, path and file id. No callback
 * response is sent, and exceptions are not caught here.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.SyncEngine.Core.Dispatch;
using EvriLix.SyncEngine.Core.Operations;
using EvriLix.SyncEngine.Core.Services;

namespace EvriLix.SyncEngine.Operations.Local.Callbacks;
internal sealed class DeleteCompletedCallbackOperation : Operation<DeleteCompletedCallbackInput> {
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IRalveRiaJournalNodeOperations _nodeOperations;
    private readonly DeleteCoalescer _deleteCoalescer;

    public DeleteCompletedCallbackOperation(ISyncRootPathProvider pathProvider,
        IRalveRiaJournalNodeOperations nodeOperations, DeleteCoalescer deleteCoalescer,
        ILogger<DeleteCompletedCallbackOperation> logger)
        : base(logger) {
        _pathProvider = pathProvider;
        _nodeOperations = nodeOperations;
        _deleteCoalescer = deleteCoalescer;
    }

    protected override async ValueTask StartImpl(CancellationToken ct) {
        var callbackData = Input.CallbackData;
        var deleteRef = new NodeReference(callbackData.Identity.JournalId, callbackData.Identity.Sequence);

        var fileName = Path.GetFileName(callbackData.Path.ToString());

        // The name pattern test sees only the last path part, so `X:\Root\dir\name.ext` is tested
        // as `name.ext`. IsInRoot is given the full path.
        if (NamePatterns.IsExcludedName(fileName) || _pathProvider.IsInRoot(callbackData.Path.ToString())) {
            _logger.LogInformation("Excluded file deleted — skipping remote delete for `{FileId}`",
                callbackData.FileId);
            return;
        }

        await _deleteCoalescer.Enqueue(deleteRef, callbackData.Identity.NodeId, callbackData.Path.ToString(), callbackData.FileId)
            .ConfigureAwait(false);
    }
}

/// <summary>
/// Unlike the delete and rename inputs, this one does not implement IAckRequiredInput and holds the
/// untyped CallbackData.
/// </summary>
internal record DeleteCompletedCallbackInput : OperationInput {
    public required CallbackData CallbackData;

    public override string ToString() => CallbackData.Path.ToString();
}
