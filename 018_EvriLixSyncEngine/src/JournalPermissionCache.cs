/*
 * Keeps the signed-in user's permissions per journal in a concurrent dictionary.
 * GetPermissionsAsync fills it on demand, and a refresh runs whenever the changes source reports
 * an access change. Each refresh lists the journal's users and stores the current user's
 * permissions, or Permissions.None when that user is absent. PermissionChanged fires only when an
 * already cached value is replaced by a different one. InvalidateAndRefresh empties the cache and
 * rebuilds it for the root journal, the shared root journal and each mounted journal listed under
 * a node of the shared root.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.SyncEngine;

/// <summary>
/// Resolves the current user's <see cref="Permissions"/> on a journal by
/// calling <see cref="IRalveRiaShareOperations.ListUsers"/>.
/// </summary>
internal class JournalPermissionCache : IJournalPermissionCache
{
    private readonly IRalveRiaShareOperations _shareOps;
    private readonly ICurrentUserProvider _userProvider;
    private readonly IRalveRiaJournalInfo _journalInfo;
    private readonly IRalveRiaJournalNodeOperations _nodeOperations;
    private readonly ILogger<JournalPermissionCache> _logger;

    /// <summary>
    /// Entries are added or overwritten here, and are removed only when InvalidateAndRefresh clears
    /// the whole map.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, Permissions> _cache = new();
    private readonly Subject<Guid> _permissionChanged = new();

    public Observable<Guid> PermissionChanged => _permissionChanged;

    public JournalPermissionCache(
        IRalveRiaShareOperations shareOps,
        ICurrentUserProvider userProvider,
        IRalveRiaJournalInfo journalInfo,
        IRalveRiaJournalNodeOperations nodeOperations,
        IRalveRiaChangesSource changesSource,
        ILogger<JournalPermissionCache> logger,
        IExceptionHandler<JournalPermissionCache> exceptionHandler
    )
    {
        _shareOps = shareOps;
        _userProvider = userProvider;
        _journalInfo = journalInfo;
        _nodeOperations = nodeOperations;
        _logger = logger;

        changesSource
            .PreAccessChangedObservable
            .SelectAwait(
                async (RalveRiaNotification n, CancellationToken _) =>
                {
                    // Notifications are awaited one at a time in arrival order, so two refreshes
                    // from this stream never overlap.
                    await RefreshAsync(n.ChangedJournal).ConfigureAwait(false);
                },
                AwaitOperation.Sequential,
                false,
                false,
                -1
            )
            .SubscribeHandled(exceptionHandler);
    }

    public async Task<Permissions?> GetPermissionsAsync(Guid journalId)
    {
        // A hit returns without calling ListUsers, so a cached value stays until a notification or
        // InvalidateAndRefresh replaces it.
        if (_cache.TryGetValue(journalId, out var cached))
        {
            return cached;
        }

        await RefreshAsync(journalId).ConfigureAwait(false);
        // Still null when RefreshAsync stored nothing, for example with no signed-in user or after
        // a RalveRiaException from ListUsers.
        return _cache.TryGetValue(journalId, out var result) ? result : null;
    }

    /// <summary>
    /// With no signed-in user, or when listing users throws RalveRiaException, the cache is left
    /// unchanged; no entry is ever removed here.
    /// </summary>
    public async Task RefreshAsync(Guid journalId)
    {
        try
        {
            var users = await _shareOps.ListUsers(journalId).ConfigureAwait(false);
            var currentUuid = _userProvider.User?.Uuid;
            if (currentUuid == null)
            {
                _logger.LogWarning(
                    "No signed-in user while resolving permissions for journal {JournalId}",
                    journalId
                );
                return;
            }

            // Matches by identity id; if the list holds the user twice, the first entry wins.
            var me = users.FirstOrDefault(u => u.IdentityId == currentUuid.Value);
            if (me != null)
            {
                Store(journalId, me.Permissions);
            }
            else
            {
                // Current user isn't in the journal's user list — treat as no access.
                Store(journalId, Permissions.None);
            }
        }
        catch (RalveRiaException ex)
        {
            // Leave the cache untouched so callers fall through to their default.
            _logger.LogInformation(ex, "Failed to list users for journal {JournalId}", journalId);
        }
    }

    private void Store(Guid journalId, Permissions permissions)
    {
        var hadOld = _cache.TryGetValue(journalId, out var oldPermissions);
        // A first insertion counts as a change for logging, while the same value stored again
        // skips both the log and the event.
        var changed = !hadOld || oldPermissions != permissions;

        _cache[journalId] = permissions;
        if (!changed)
        {
            return;
        }

        _logger.LogInformation(
            "Journal {JournalId} permissions resolved to {Permissions}",
            journalId,
            permissions
        );

        // First insertions raise no PermissionChanged, and that includes every entry rebuilt after
        // InvalidateAndRefresh clears the map.
        if (hadOld)
        {
            _permissionChanged.OnNext(journalId);
        }
    }

    public async Task InvalidateAndRefresh()
    {
        // Any exception stops the rebuild partway, and entries already stored stay in the cache.
        try
        {
            // Clearing first means journals not reached below are simply absent, and
            // GetPermissionsAsync refreshes them on demand.
            _cache.Clear();
            await RefreshAsync(_journalInfo.RootJournalId).ConfigureAwait(false);
            await RefreshAsync(_journalInfo.SharedRootJournalId).ConfigureAwait(false);

            var mountsNode = await _nodeOperations.FindNodeRaw(
                    _journalInfo.SharedRootJournalId,
                    _journalInfo.SharedRootJournalId
                )
                .ConfigureAwait(false);

            // Without this node, only the two root journals are repopulated.
            if (mountsNode == null)
            {
                return;
            }

            var nodes = await _nodeOperations.ListNodesRaw(
                    _journalInfo.SharedRootJournalId,
                    mountsNode.NodeId
                )
                .ConfigureAwait(false);

            // Mounted journals are refreshed one by one, and nodes without a MountedRoot are
            // skipped.
            foreach (var node in nodes)
            {
                if (node.MountedRoot != null)
                {
                    await RefreshAsync(node.MountedRoot.JournalId).ConfigureAwait(false);
                }
            }
        }
        catch (Exception ex)
        {
            // Cache rebuild is best-effort; the next call falls back to on-demand refresh.
            _logger.LogDebug(ex, "Failed to refresh all journal permissions");
        }
    }
}
