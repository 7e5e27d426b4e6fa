/*
 * Prepares the two fixed folders under the sync root, My Files and Shared with me, at startup.
 * Initialize looks up each folder's root journal node, then makes the folder on disk a placeholder
 * carrying that node's identity. Depending on what it finds, it creates, reverts, converts or
 * moves aside the existing item. Access locks are set in a fixed order. Shared with me is opened
 * up before its setup and locked again afterwards, and creation of new items in the root is denied
 * only at the very end. Failures that leave a folder unusable are reported and end in
 * ShowErrorAndQuit. Failures to set a lock are only logged.
 */
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.FileSystem;

internal class SpecialDirsHandler : ISpecialDirsHandler, EvriLix.Shared.Contracts.FileSystem.ISpecialDirsHandler
{
    /// <summary>
    /// If an ACL change on the root takes at least this many milliseconds, it is logged at
    /// Information level instead of Debug.
    /// </summary>
    private const int SLOW_ROOT_LOCK_MS = 1000;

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
    /// Both special folders are fixed names directly under the sync root. The explicit interface
    /// members below return the same paths as strings.
    /// </summary>
    public LocalPath MyFilesDir => _rootPathProvider.GetRootPath().Combine("My Files");

    public LocalPath SharedWithMeDir => _rootPathProvider.GetRootPath().Combine("Shared with me (Coming soon)");

    string EvriLix.Shared.Contracts.FileSystem.ISpecialDirsHandler.MyFilesDir => MyFilesDir.ToString();

    string EvriLix.Shared.Contracts.FileSystem.ISpecialDirsHandler.SharedWithMeDir => SharedWithMeDir.ToString();

    public async Task Initialize()
    {
        // Each root node is looked up with its journal id used both as the journal and as the node
        // id.
        var myFilesNode = await _nodeOperations.FindNodeRaw(
            _journalInfo.RootJournalId,
            _journalInfo.RootJournalId
        );
        var sharedWithMeNode = await _nodeOperations.FindNodeRaw(
            _journalInfo.SharedRootJournalId,
            _journalInfo.SharedRootJournalId
        );

        if (myFilesNode is null || sharedWithMeNode is null)
        {
            _messageBoxWrapper.ShowErrorAndQuit(
                "One of root journal nodes is not present. Application can't continue. Please contact support",
                "Fatal error"
            );
        }

        // My Files is set up before the Shared with me lock is lifted. Each setup failure is
        // wrapped in SpecialDirsHandlerException and reported before quitting.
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

        // Shared with me is normally denied all access, so the lock is lifted first; otherwise
        // opening and repairing the folder would fail.
        TrySetSharedWithMeLock(false);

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

        // After setup, the folder gets its icon, is excluded recursively from pinning and is
        // relocked. Only then is root item creation denied, since placeholder creation and
        // move-aside both lift that lock earlier.
        ShellIconHelper.SetFolderIcon(SharedWithMeDir.ToString());

        SetSharedWithMeExcluded();
        TrySetSharedWithMeLock(true);
        TrySetRootCreationLock(true);
    }

    /// <summary>
    /// Wraps the underlying failure with a message that names which step failed.
    /// </summary>
    internal class SpecialDirsHandlerException(string message, Exception exception) : Exception(message, exception);

    /// <summary>
    /// Applies or lifts the deny-create ACL on the root and times it. For example, a write taking
    /// 1500 ms is logged at Information and one taking 40 ms at Debug. Any exception is logged as a
    /// warning and not rethrown, so the caller carries on.
    /// </summary>
    private void TrySetRootCreationLock(bool isLocked)
    {
        var stopwatch = Stopwatch.StartNew();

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

            if (stopwatch.ElapsedMilliseconds >= SLOW_ROOT_LOCK_MS)
            {
                _logger.LogInformation(
                    "Root creation lock set to {IsLocked} in {ElapsedMs}ms — the DACL write propagated through the whole root",
                    isLocked,
                    stopwatch.ElapsedMilliseconds
                );
            }
            else
            {
                _logger.LogDebug(
                    "Root creation lock set to {IsLocked} in {ElapsedMs}ms",
                    isLocked,
                    stopwatch.ElapsedMilliseconds
                );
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
    /// Denies or allows all access on Shared with me. As with the root lock, a failure is only
    /// logged as a warning.
    /// </summary>
    private void TrySetSharedWithMeLock(bool isLocked)
    {
        try
        {
            if (isLocked)
            {
                AclHelper.DenyAllAccess(SharedWithMeDir);
            }
            else
            {
                AclHelper.AllowAllAccess(SharedWithMeDir);
            }

            _logger.LogDebug("`Shared with me` lock set to {IsLocked}", isLocked);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(
                ex,
                "Could not {Action} the `Shared with me` lock",
                isLocked ? "apply" : "lift"
            );
        }
    }

    /// <summary>
    /// Works through the cases in order and stops at the first one that applies. The node's Name
    /// and NodeId are used without a null check.
    /// </summary>
    private void SetupValidRoot(Node? node, LocalPath expectedPath)
    {
        // Missing
        if (!_fileOperationWrapper.DirectoryExists(expectedPath) && !_fileOperationWrapper.FileExists(expectedPath))
        {
            _logger.LogInformation(
                "`{Name}` not present — creating placeholder at `{Path}`",
                node.Name,
                _pathHashConverter.GetHashedPath(expectedPath)
            );
            CreatePlaceholderOrFail(node);
            return;
        }

        using var handle = _fileOperationWrapper.OpenHandle(
            expectedPath,
            DesiredAccess.None,
            FileShare.Read | FileShare.Write | FileShare.Delete
        );
        // A null result means the item at the path is not a placeholder.
        var info = _cloudFilterApi.TryGetBasicPlaceholderInfo(handle);

        // Already valid
        if (info is not null && info.FileIdentity.NodeId == node.NodeId)
        {
            _logger.LogInformation(
                "`{Name}` already valid at `{Path}`",
                node.Name,
                _pathHashConverter.GetHashedPath(expectedPath)
            );
            return;
        }

        // Invalid — revert placeholder with cloud tag that has wrong identity
        if (_cloudFilterApi.HasCloudTag(handle))
        {
            // If the revert fails, it reports the error and calls ShowErrorAndQuit.
            RevertOrFail(handle, node);
        }

        // Invalid — convert non-placeholder directory at this path into one
        if (_fileOperationWrapper.GetAttributes(handle).HasFlag(FileAttributesEx.Directory))
        {
            // The directory, which holds no other identity by now, gets this node's and is marked in sync.
            _cloudFilterApi.ConvertToPlaceholder(handle, node.ToIdentity(), markInSync: true);
            _logger.LogInformation(
                "`{Name}` converted to placeholder at `{Path}`",
                node.Name,
                _pathHashConverter.GetHashedPath(expectedPath)
            );
            return;
        }

        // Last resort
        handle.Dispose();
        // Reaching this point means the path holds something other than a directory, such as a
        // file. The handle is released first so it does not hold the item open during the move.
        // The item is then moved aside and a fresh placeholder is created at its place.
        MoveAsideOrFail(expectedPath, node);
        CreatePlaceholderOrFail(node);
        _logger.LogInformation(
            "`{Name}` recreated at `{Path}` after move-aside",
            _pathHashConverter.GetHashedPath(node.Name),
            _pathHashConverter.GetHashedPath(expectedPath)
        );
    }

    /// <summary>
    /// Lifts the root creation lock first; it stays lifted until Initialize sets it again at the
    /// end.
    /// </summary>
    private void CreatePlaceholderOrFail(Node node)
    {
        // While root is locked placeholder creation fails while nested creation succeeds
        TrySetRootCreationLock(false);

        // A single node is passed in, so results[0] is its only outcome. ExceptionDispatchInfo
        // rethrows the stored exception with its original stack trace, so SetupValidRoot's caller
        // sees the real cause.
        var results = _cloudFilterApi.CreatePlaceholdersV4(new[] { node }, _rootPathProvider.GetRootPath());
        if (results[0].Exception is not null)
        {
            ExceptionDispatchInfo.Throw(results[0].Exception!);
        }
    }

    /// <summary>
    /// The item is renamed to a free path from GetDeconflictingPath, so the user's data is kept
    /// rather than deleted. A failed move is reported as an error and followed by ShowErrorAndQuit.
    /// </summary>
    private void MoveAsideOrFail(LocalPath expectedPath, Node node)
    {
        TrySetRootCreationLock(false);

        var deconflictingPath = _fileOperationWrapper.GetDeconflictingPath(expectedPath);

        try
        {
            _logger.LogWarning(
                "Moving aside item at `{Path}` to `{Destination}` to make room for `{Name}`",
                expectedPath,
                deconflictingPath,
                node.Name
            );
            _fileOperationWrapper.MoveDir(expectedPath, deconflictingPath);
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
                node.Name
                    + " location is occupied by another item that could not be moved. Please contact support or reinstall the application.",
                "Fatal error"
            );
        }
    }

    /// <summary>
    /// Reverting strips the placeholder and its wrong identity from the item. SetupValidRoot can
    /// then convert it if it is a directory, or move it aside if not.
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
                node.Name + " metadata is invalid. Please contact support or reinstall the application.",
                "Fatal error"
            );
        }
    }

    /// <summary>
    /// Sets the Excluded pin state on the folder and, through Recurse, on everything beneath it.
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
    /// Does the opposite of SetSharedWithMeExcluded. If the item is not a placeholder it returns
    /// without changes. Otherwise it resets an Excluded pin state to Unspecified recursively and
    /// marks the folder in sync if it is not already.
    /// </summary>
    private void EnsureSharedWithMeUsable()
    {
        using var handle = _fileOperationWrapper.OpenHandle(
            SharedWithMeDir,
            DesiredAccess.None,
            FileShare.Read | FileShare.Write | FileShare.Delete
        );

        var info = _cloudFilterApi.TryGetBasicPlaceholderInfo(handle);
        if (info == null)
        {
            return;
        }

        if (info.PinState == FilePinState.Excluded)
        {
            _logger.LogInformation(
                "Resetting `Shared with me` pin state from Excluded to Unspecified"
            );
            _cloudFilterApi.SetPinState(handle, FilePinState.Unspecified, FilePinFlags.Recurse);
        }

        if (info.InSyncState != FileInSyncState.InSync)
        {
            _cloudFilterApi.SetInSyncState(handle, true);
        }
    }
}
