/*
 * Receives the argument arrays of later launches from LaunchInputs. For each one it shows the main
 * window and sends it to a sharing dialog for a file or to the deep-link handler. StartWatching
 * subscribes once and handles the arrays one after another. A shell action carries an NTFS file
 * id, which is resolved to a path through a handle and accepted only when that path lies under the
 * sync root. Anything unmatched is logged and dropped, and Dispose ends the subscription.
 */
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.App;

/// <summary>
/// Dispatches launch args forwarded from subsequent instances of the app.
/// </summary>
internal sealed class LaunchArgsWatcher : ILaunchArgsWatcher, IDisposable
{
    /// <summary>
    /// First argument of a shell-context action, whose expected shape is [shell-action, verb, file
    /// id].
    /// </summary>
    private const string ShellActionCommand = "shell-action";

    private const string DeepLinkScheme = "evrilix";

    private readonly IExceptionHandler<LaunchArgsWatcher> _exceptionHandler;
    private readonly IMainWindowService _windowService;
    private readonly IDeepLinkHandler _deepLinkHandler;
    private readonly ISharingModalsManager _sharingModalsManager;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileOperationWrapper _fileOps;
    private readonly IPathHashConverter _pathHash;
    private readonly ILogger<LaunchArgsWatcher> _logger;
    private readonly Observable<string[]> _subsequentLaunches;

    /// <summary>
    /// Stays null until StartWatching runs; Dispose does not reset it, so a disposed watcher cannot
    /// be started again.
    /// </summary>
    private IDisposable? _subscription;

    public LaunchArgsWatcher(
        LaunchInputs launchInputs,
        IExceptionHandler<LaunchArgsWatcher> exceptionHandler,
        IMainWindowService windowService,
        IDeepLinkHandler deepLinkHandler,
        ISharingModalsManager sharingModalsManager,
        ISyncRootPathProvider pathProvider,
        IFileOperationWrapper fileOps,
        IPathHashConverter pathHash,
        ILogger<LaunchArgsWatcher> logger)
    {
        _exceptionHandler = exceptionHandler;
        _windowService = windowService;
        _deepLinkHandler = deepLinkHandler;
        _sharingModalsManager = sharingModalsManager;
        _pathProvider = pathProvider;
        _fileOps = fileOps;
        _pathHash = pathHash;
        _logger = logger;
        _subsequentLaunches = launchInputs.SubsequentLaunches;
    }

    public void StartWatching()
    {
        // Idempotent — only the first call wires up the observable.
        if (_subscription is not null)
        {
            return;
        }

        // Sequential awaiting keeps a later array from being processed while an earlier deep link
        // is still awaited, so arrays are handled in arrival order.
        _subscription = _subsequentLaunches
            .SelectAwait(async (args, _) => await ProcessArgs(args), AwaitOperation.Sequential, false)
            .SubscribeHandled(_exceptionHandler);
    }

    private async ValueTask ProcessArgs(string[] args)
    {
        // Called before any matching, so malformed or unknown arguments also bring the window
        // forward.
        _windowService.ShowWindow();

        // Case order matters: the exact three-element form with a parseable id is tried first, so
        // [shell-action, share, abc] or any four-element shell-action array falls through to the
        // third case and is only logged.
        switch (args)
        {
            case [ShellActionCommand, var action, var rawFileId]
                when long.TryParse(rawFileId, out var fileId):
                DispatchShellAction(action, fileId);
                return;

            // Only a lone argument is tested as a deep link; a URI followed by more arguments
            // lands in the default case.
            case [var arg] when IsDeepLink(arg):
                await _deepLinkHandler.ProcessDeepLink(arg);
                return;

            case [ShellActionCommand, var action, .. ]:
                _logger.LogWarning(
                    "Ignoring malformed shell-action (verb `{Verb}`, unparseable file id)",
                    action);
                return;

            default:
                _logger.LogWarning("Ignoring unrecognised launch args ({Count})", args.Length);
                return;
        }
    }

    private static bool IsDeepLink(string arg)
        => Uri.TryCreate(arg, UriKind.Absolute, out var uri)
           && uri.Scheme == DeepLinkScheme;

    private void DispatchShellAction(string action, long rawFileId)
    {
        var path = ResolveFileIdToPath(new FileId(rawFileId));
        if (path is null)
        {
            _logger.LogWarning("Could not resolve NTFS FileId {FileId} to a path", rawFileId);
            return;
        }

        // The verb is examined only after both checks pass, so an unknown verb on an unresolvable
        // id logs just the resolution warning, and the out-of-root path is logged hashed.
        if (!FileSystemHelper.IsUnderRoot(path, _pathProvider.GetRootPath()))
        {
            _logger.LogWarning(
                "FileId {FileId} resolved to `{Path}` which is outside the sync root",
                rawFileId, _pathHash.GetHashedPath(path));
            return;
        }

        switch (action)
        {
            case "share":
                _sharingModalsManager.ShowShare(path);
                break;
            case "share-link":
                _sharingModalsManager.ShowShareViaLink(path);
                break;
            case "manage-access":
                _sharingModalsManager.ShowManageAccess(path);
                break;
            default:
                _logger.LogWarning("Unknown shell action: {Action}", action);
                break;
        }
    }

    /// <summary>
    /// Opens a short-lived handle by NTFS file id and reads back its
    /// path. The handle is released immediately and shares read, write
    /// and delete access.
    /// </summary>
    private string? ResolveFileIdToPath(FileId fileId)
    {
        try
        {
            using var handle = _pathProvider.OpenHandle(
                fileId,
                DesiredAccess.None,
                FileShare.ReadWrite | FileShare.Delete,
                true,
                false,
                true);
            return _fileOps.GetFilePathByHandle(handle).ToString();
        }
        catch (Exception ex)
        {
            // Every failure becomes null, including an id that no longer exists, so the caller
            // logs a warning instead of throwing.
            _logger.LogDebug(ex, "Failed to resolve NTFS FileId {FileId}", (long)fileId);
            return null;
        }
    }

    public void Dispose()
        => _subscription?.Dispose();
}
