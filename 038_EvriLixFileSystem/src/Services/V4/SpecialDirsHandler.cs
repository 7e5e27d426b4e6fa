/*
 * Makes sure the two fixed folders under the sync root, My Files and Shared with me, exist as
 * cloud placeholders bound to the root journal nodes. Initialize lifts a deny-create rule on the
 * root, looks up both nodes, and runs SetupValidRoot on each. It then gives Shared with me its
 * folder icon and an Excluded pin state, and finally sets the rule again. SetupValidRoot picks one
 * repair per folder: create it, keep it, revert and convert it, convert a plain directory, or move
 * a non-directory aside and recreate it. Any failure is reported to the exception handler and
 * followed by ShowErrorAndQuit.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Core;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Core.Helpers;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.Shared;
using EvriLix.Shared.Services.IO;
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace EvriLix.FileSystem.Services.V4;

internal class SpecialDirsHandler : ISpecialDirsHandler
{
    private readonly ISyncRootPathProvider _rootPathProvider;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IRalveRiaJournalInfo _journalInfo;
    private readonly IRalveRiaJournalNodeOperations _nodeOperations;
    private readonly ICloudFilterApiV4 _cloudFilterApi;
    private readonly IMessageBoxWrapper _messageBoxWrapper;
    private readonly IExceptionHandler<SpecialDirsHandler> _exceptionHandler;
    private readonly IPathHashConverter _pathHashConverter;
    private readonly ILogger<SpecialDirsHandler> _logger;

    public SpecialDirsHandler(
        ISyncRootPathProvider rootPathProvider,
        IFileOperationWrapper fileOperationWrapper,
        IRalveRiaJournalInfo journalInfo,
        IRalveRiaJournalNodeOperations nodeOperations,
        ICloudFilterApiV4 cloudFilterApi,
        IMessageBoxWrapper messageBoxWrapper,
        IExceptionHandler<SpecialDirsHandler> exceptionHandler,
        IPathHashConverter pathHashConverter,
        ILogger<SpecialDirsHandler> logger
    )
    {
        _rootPathProvider = rootPathProvider;
        _fileOperationWrapper = fileOperationWrapper;
        _journalInfo = journalInfo;
        _nodeOperations = nodeOperations;
        _cloudFilterApi = cloudFilterApi;
        _messageBoxWrapper = messageBoxWrapper;
        _exceptionHandler = exceptionHandler;
        _pathHashConverter = pathHashConverter;
        _logger = logger;
    }

    /// <summary>
    /// Both folder paths are recomputed from the current root path on every read.
    /// </summary>
    public string MyFilesDir => Path.Combine(_rootPathProvider.GetRootPath(), "My Files");

    public string SharedWithMeDir =>
        Path.Combine(_rootPathProvider.GetRootPath(), "Shared with me (Coming soon)");

    public async Task Initialize()
    {
        // Creating children in the root must be allowed while placeholders are created or moved
        // there. Failures to toggle the rule are only logged, so setup carries on either way.
        TrySetRootCreationLock(isLocked: false);

        // The journal id is passed as both arguments to find each root node.
        Node myFilesNode = await _nodeOperations.FindNodeRaw(
            _journalInfo.RootJournalId,
            _journalInfo.RootJournalId
        );
        Node sharedWithMeNode = await _nodeOperations.FindNodeRaw(
            _journalInfo.SharedRootJournalId,
            _journalInfo.SharedRootJournalId
        );

        // Either node missing is fatal; the later steps use both nodes without another null check.
        if (myFilesNode == null || sharedWithMeNode == null)
        {
            _messageBoxWrapper.ShowErrorAndQuit(
                "One of root journal nodes is not present. Application can't continue. Please contact support",
                "Fatal error"
            );
        }

        // Each folder gets its own try, so the reported exception and the dialog name the folder
        // that failed.
        try
        {
            SetupValidRoot(myFilesNode, MyFilesDir);
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(
                new SpecialDirsHandlerException("Could not setup My Files", ex)
            );
            _messageBoxWrapper.ShowErrorAndQuit(
                "Could not setup My Files directory. Application can't continue. Please contact support",
                "Fatal error"
            );
        }

        try
        {
            SetupValidRoot(sharedWithMeNode, SharedWithMeDir);
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(
                new SpecialDirsHandlerException("Could not setup Shared with me", ex)
            );
            _messageBoxWrapper.ShowErrorAndQuit(
                "Could not setup Shared with me directory. Application can't continue. Please contact support",
                "Fatal error"
            );
        }

        // The icon and the Excluded pin apply only to Shared with me, and they run after both
        // folders have been set up.
        ShellIconHelper.SetFolderIcon(SharedWithMeDir);
        SetSharedWithMeExcluded();

        TrySetRootCreationLock(isLocked: true);
    }

    /// <summary>
    /// Applies or removes the deny-create rule on the root path through AclHelper. Exceptions are
    /// caught and logged with "apply" or "lift", so a failure never reaches Initialize.
    /// </summary>
    private void TrySetRootCreationLock(bool isLocked)
    {
        _logger.LogDebug("Toggling root ACL rule to {isLocked}", isLocked);
        try
        {
            if (isLocked)
            {
                AclHelper.DenyChildItemCreation(_rootPathProvider.GetRootPath());
            }
            else
            {
                AclHelper.AllowChildItemCreation(_rootPathProvider.GetRootPath());
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(
                ex,
                "Could not {Action} the root creation lock",
                isLocked ? "apply" : "lift"
            );
        }
    }

    /// <summary>
    /// Brings expectedPath to a placeholder bound to node, checking cases in this order. It creates
    /// one when nothing is there, keeps a placeholder with the same NodeId, reverts one with
    /// another NodeId, converts a directory, or moves a non-directory aside and recreates.
    /// Exceptions from creation and conversion propagate to Initialize's catch.
    /// </summary>
    private void SetupValidRoot(Node node, string expectedPath)
    {
        // Either a file or a directory at the path counts as occupied.
        var pathExists =
            _fileOperationWrapper.DirectoryExists(expectedPath)
            || _fileOperationWrapper.FileExists(expectedPath);

        if (!pathExists)
        {
            // Paths are logged through the hash converter, not in plain form.
            _logger.LogInformation(
                "`{Name}` not present — creating placeholder at `{Path}`",
                node.Name,
                _pathHashConverter.GetHashedPath(expectedPath)
            );
            CreatePlaceholderOrFail(node);
            return;
        }

        // The handle requests no data access and shares read, write and delete, so it serves only
        // metadata and placeholder calls.
        using var handle = _fileOperationWrapper.OpenHandle(
            expectedPath,
            DesiredAccess.None,
            FileShare.Read | FileShare.Write | FileShare.Delete
        );

        var placeholderInfo = _cloudFilterApi.GetBasicPlaceholderInfo(handle);

        // Only the NodeId is compared; a placeholder with this node's id is left untouched.
        if (placeholderInfo != null && placeholderInfo.FileIdentity.NodeId == node.NodeId)
        {
            _logger.LogInformation(
                "`{Name}` already valid at `{Path}`",
                node.Name,
                _pathHashConverter.GetHashedPath(expectedPath)
            );
            return;
        }

        // Valid placeholder but for a different node → replace with the intended one.
        if (placeholderInfo != null)
        {
            // After a revert, the item falls through to the directory check below like any plain
            // item.
            RevertOrFail(handle, node);
        }

        // Attributes are read through the handle that is still open.
        var isDirectory = _fileOperationWrapper
            .GetAttributes(handle)
            .HasFlag(FileAttributesEx.DIRECTORY);

        // Exists as a normal directory - convert it.
        if (isDirectory)
        {
            // The directory, including one just reverted, becomes a placeholder carrying node's
            // identity, with overwriteIdentity set to true.
            _cloudFilterApi.ConvertToPlaceholder(handle, node.ToIdentity(), overwriteIdentity: true);
            _logger.LogInformation(
                "`{Name}` converted to placeholder at `{Path}`",
                node.Name,
                _pathHashConverter.GetHashedPath(expectedPath)
            );
            return;
        }

        // The handle is closed before the move so it does not hold the item open. The using
        // declaration still disposes it at scope end.
        handle.Dispose();

        // Otherwise there is a non-directory item — move it away.
        MoveAsideOrFail(expectedPath, node);
        CreatePlaceholderOrFail(node);
        _logger.LogInformation(
            "`{Name}` recreated at `{Path}` after move-aside",
            _pathHashConverter.GetHashedPath(node.Name),
            _pathHashConverter.GetHashedPath(expectedPath)
        );
    }

    /// <summary>
    /// Creates a single placeholder for node under the root path. The result's first entry
    /// corresponds to that one node, and its exception is rethrown with the original stack trace,
    /// so Initialize's catch sees the real cause.
    /// </summary>
    private void CreatePlaceholderOrFail(Node node)
    {
        var result = _cloudFilterApi.CreatePlaceholdersV4(new[] { node }, _rootPathProvider.GetRootPath());

        if (result[0].Exception != null)
        {
            ExceptionDispatchInfo.Throw(result[0].Exception!);
        }
    }

    /// <summary>
    /// Moves the occupying item to a free path chosen by the wrapper. A failed move is reported and
    /// followed by ShowErrorAndQuit instead of an exception to the caller.
    /// </summary>
    private void MoveAsideOrFail(string expectedPath, Node node)
    {
        var destination = _fileOperationWrapper.GetDeconflictingPath(expectedPath);

        try
        {
            _logger.LogWarning(
                "Moving aside item at `{Path}` to `{Destination}` to make room for `{Name}`",
                expectedPath,
                destination,
                node.Name
            );

            _fileOperationWrapper.MoveDir(expectedPath, destination);
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(
                new SpecialDirsHandlerException(
                    $"Could not move aside item occupying `{expectedPath}` (NodeId {node.NodeId})",
                    ex
                )
            );
            _messageBoxWrapper.ShowErrorAndQuit(
                $"{node.Name} location is occupied by another item that could not be moved. Please contact support or reinstall the application.",
                "Fatal error"
            );
        }
    }

    /// <summary>
    /// Reverts the placeholder that is bound to the wrong node, using the open handle. A failure is
    /// reported and followed by ShowErrorAndQuit rather than thrown.
    /// </summary>
    private void RevertOrFail(SafeHandle handle, Node node)
    {
        try
        {
            _logger.LogWarning(
                "Reverting placeholder with wrong identity at `{Name}`",
                _pathHashConverter.GetHashedPath(node.Name)
            );
            _cloudFilterApi.RevertPlaceholder(handle);
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(
                new SpecialDirsHandlerException(
                    $"Could not revert invalid placeholder for `{node.Name}` (NodeId {node.NodeId})",
                    ex
                )
            );
            _messageBoxWrapper.ShowErrorAndQuit(
                $"{node.Name} metadata is invalid. Please contact support or reinstall the application.",
                "Fatal error"
            );
        }
    }

    /// <summary>
    /// Pins Shared with me as Excluded with the Recurse flag, so the state applies to the folder
    /// and everything below it.
    /// </summary>
    private void SetSharedWithMeExcluded()
    {
        using var handle = _fileOperationWrapper.OpenHandle(
            SharedWithMeDir,
            DesiredAccess.None,
            FileShare.Read | FileShare.Write | FileShare.Delete
        );
        _cloudFilterApi.SetPinState(handle, FilePinState.Excluded, FilePinFlags.Recurse);
    }

    /// <summary>
    /// Marks Shared with me as in sync when it is a placeholder in any other sync state. A null
    /// result, meaning no placeholder info, leaves it untouched.
    /// </summary>
    private void EnsureSharedWithMeInSync()
    {
        using var handle = _fileOperationWrapper.OpenHandle(
            SharedWithMeDir,
            DesiredAccess.None,
            FileShare.Read | FileShare.Write | FileShare.Delete
        );
        var info = _cloudFilterApi.GetBasicPlaceholderInfo(handle);
        if (info != null && info.InSyncState != FileInSyncState.InSync)
        {
            _cloudFilterApi.SetInSyncState(handle, true);
        }
    }

    /// <summary>
    /// Carries a message naming the folder or node that failed, with the original exception kept as
    /// the inner exception for the handler.
    /// </summary>
    internal class SpecialDirsHandlerException : Exception
    {
        public SpecialDirsHandlerException(string message, Exception exception)
            : base(message, exception) { }
    }
}
