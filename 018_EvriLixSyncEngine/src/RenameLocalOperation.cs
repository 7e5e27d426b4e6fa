using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;

namespace EvriLix.SyncEngine;

/// <summary>
/// Executes a local rename: moves the item on disk to its target path.
/// </summary>
internal sealed class RenameLocalOperation : Operation<RenameLocalInput>
{
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IOperationRequestor _operationRequestor;

    public RenameLocalOperation(
        ISyncRootPathProvider pathProvider,
        IFileOperationWrapper fileOperationWrapper,
        IOperationRequestor operationRequestor,
        ILogger<RenameLocalOperation> logger)
        : base(logger)
    {
        _pathProvider = pathProvider;
        _fileOperationWrapper = fileOperationWrapper;
        _operationRequestor = operationRequestor;
    }

    /// <summary>
    /// Runs the rename only when the target path does not yet hold a valid item; otherwise it only logs
    /// completion. An IO or access failure during the move hands the item to a ReconcileFromLocal
    /// operation instead of failing.
    /// </summary>
    protected override async ValueTask StartImpl(CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var targetPath = _pathProvider.ConvertToPluginPath(Input.TargetPath);

        // The move is attempted only if the converted target path does not yet hold a valid item, so an
        // existing target skips straight to the completion log.
        if (!_fileOperationWrapper.ValidItemExists(targetPath))
        {
            var sourcePath = Input.FullPath;

            _logger.LogInformation(
                "Rename for node {NodeId}",
                Input.NodeId);

            try
            {
                ct.ThrowIfCancellationRequested();

                // The comparison ignores case, so a rename that changes only letter case is
                // reported as "same path" and no move is made.
                if (_fileOperationWrapper.ValidItemExists(sourcePath)
                    && !string.Equals(sourcePath, targetPath, StringComparison.OrdinalIgnoreCase))
                {
                    // MoveDirectory is used for both files and directories here; success is only
                    // logged when the target is seen afterwards.
                    _fileOperationWrapper.MoveDirectory(sourcePath, targetPath);

                    if (_fileOperationWrapper.ValidItemExists(targetPath))
                    {
                        _logger.LogInformation(
                            "Direct file move applied successfully for node {NodeId}, fileId = {FileId}",
                            Input.NodeId,
                            Input.FileId);
                    }
                }
                else if (!_fileOperationWrapper.ValidItemExists(sourcePath))
                {
                    _logger.LogInformation(
                        "Source path does not exist for {NodeId}, skipping rename: fileId = {FileId}",
                        Input.NodeId,
                        Input.FileId);
                }
                else
                {
                    _logger.LogInformation(
                        "Target and Source paths are the same for node {NodeId}, fileId = {FileId}",
                        Input.NodeId,
                        Input.FileId);
                }
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                _logger.LogInformation(
                    exception,
                    "File move was not applied for node {NodeId} (likely in use by another app), fileId = {FileId}",
                    Input.NodeId,
                    Input.FileId);

                // Checked again so a cancelled operation does not queue a reconcile after the
                // failed move.
                ct.ThrowIfCancellationRequested();

                // Reconciles from the source path, since the item is assumed to still sit there
                // after the move failed.
                var requestedOperationId = _operationRequestor.RequestSpecificOperation(
                    new ReconcileFromLocalInput { ItemPath = sourcePath, ParentOperationId = OperationId });

                _logger.LogInformation(
                    "Reconcile from local was requested, operation {OperationId}, for node {NodeId}, fileId = {FileId}",
                    requestedOperationId,
                    Input.NodeId,
                    Input.FileId);

                // Returning here skips the "Finished renaming" log, so that message means no move
                // failure was caught.
                return;
            }
        }

        _logger.LogInformation(
            "Finished renaming {NodeType} node {NodeId}, fileId = {FileId}",
            Input.TargetNodeType,
            Input.NodeId,
            Input.FileId);
    }
}

/// <summary>
/// Input for <see cref="RenameLocalOperation"/>.
/// </summary>
internal record RenameLocalInput : LocalOperationInput
{
    /// <summary>
    /// Final local path where the item should exist (converted to plugin path internally).
    /// </summary>
    public required string TargetPath { get; set; }

    /// <inheritdoc />
    public override string ToString()
    {
        return TargetPath;
    }
}
