/*
 * Caches the current user's permissions for each journal, filling entries on demand from the
 * journal's user list and refreshing them when the changes source reports an access change.
 * GetPermissionsAsync serves cached values and otherwise runs RefreshAsync, which is the only code
 * that decides a value. InvalidateAndRefresh clears the cache and reloads the root, shared-root
 * and mounted shared journals. When the user list cannot be read or no user is signed in, the
 * value falls back to Owner.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Sharing;
using EvriLix.Shared.Contracts.Users;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.Shared;
using R3;
using EvriLix.Shared.Contracts;
using ICurrentUserProvider = EvriLix.Shared.Contracts.ICurrentUserProvider;
using IJournalPermissionCache = EvriLix.Shared.Contracts.V4.IJournalPermissionCache;
using IRalveRiaChangesSource = EvriLix.Shared.Contracts.IRalveRiaChangesSource;
using IRalveRiaJournalInfo = EvriLix.Shared.Contracts.IRalveRiaJournalInfo;
using IRalveRiaJournalNodeOperations = EvriLix.Shared.Contracts.IRalveRiaJournalNodeOperations;
using IRalveRiaShareOperations = EvriLix.Shared.Contracts.IRalveRiaShareOperations;

namespace EvriLix.SyncEngine.Core.Services;

internal class JournalPermissionCache : IJournalPermissionCache
{
    private readonly ConcurrentDictionary<Guid, Permissions> _cache = new();
    private readonly IRalveRiaShareOperations _shareOps;
    private readonly ICurrentUserProvider _userProvider;
    private readonly IRalveRiaJournalInfo _journalInfo;
    private readonly IRalveRiaJournalNodeOperations _nodeOperations;
    private readonly ILogger<JournalPermissionCache> _logger;

    public JournalPermissionCache(
        IRalveRiaShareOperations shareOps,
        ICurrentUserProvider userProvider,
        IRalveRiaJournalInfo journalInfo,
        IRalveRiaJournalNodeOperations nodeOperations,
        IRalveRiaChangesSource changesSource,
        ILogger<JournalPermissionCache> logger,
        IExceptionHandler<JournalPermissionCache> exceptionHandler)
    {
        _shareOps = shareOps;
        _userProvider = userProvider;
        _journalInfo = journalInfo;
        _nodeOperations = nodeOperations;
        _logger = logger;

        // Each access-change notification refreshes only the journal it names; exceptions from the
        // pipeline go to the injected exception handler.
        changesSource.PreAccessChangedObservable
            .SelectAwait(async (n, _) =>
            {
                await RefreshAsync(n.ChangedJournal).ConfigureAwait(false);
                return;
            })
            .SubscribeHandled(exceptionHandler);
    }

    public async Task<Permissions> GetPermissionsAsync(Guid journalId)
    {
        if (_cache.TryGetValue(journalId, out var cached))
        {
            return cached;
        }

        await RefreshAsync(journalId).ConfigureAwait(false);
        // RefreshAsync writes an entry on every path it handles; Owner is returned if none is
        // present afterwards.
        return _cache.TryGetValue(journalId, out var refreshed) ? refreshed : Permissions.Owner;
    }

    public async Task RefreshAsync(Guid journalId)
    {
        try
        {
            var users = await _shareOps.ListUsers(journalId).ConfigureAwait(false);
            var currentUserUuid = _userProvider.User?.Uuid;

            // Without a signed-in user there is nothing to match against the list, so Owner
            // permissions are assumed.
            if (currentUserUuid is null)
            {
                _cache[journalId] = Permissions.Owner;
                return;
            }

            var owner = users.FirstOrDefault(u => u.IdentityId == currentUserUuid);
            if (owner is not null)
            {
                _cache[journalId] = owner.Permissions;
                return;
            }

            // A non-empty list that lacks the current user yields None, while an empty list yields
            // Owner.
            _cache[journalId] = users.Length > 0 ? Permissions.None : Permissions.Owner;
        }
        catch (RalveRiaException ex)
        {
            _logger.LogInformation(ex, "Failed to list users for journal {JournalId}, defaulting to Owner", journalId);
            _cache[journalId] = Permissions.Owner;
        }
    }

    public async Task InvalidateAndRefresh()
    {
        try
        {
            // The cache is cleared first, so lookups during the reload fall through to
            // RefreshAsync for journals not yet reloaded.
            _cache.Clear();
            await RefreshAsync(_journalInfo.RootJournalId).ConfigureAwait(false);
            await RefreshAsync(_journalInfo.SharedRootJournalId).ConfigureAwait(false);

            var sharedRoot = await _nodeOperations.FindNodeRaw(
                _journalInfo.SharedRootJournalId,
                _journalInfo.SharedRootJournalId).ConfigureAwait(false);

            if (sharedRoot is null)
            {
                return;
            }

            var children = await _nodeOperations.ListNodesRaw(
                _journalInfo.SharedRootJournalId,
                sharedRoot.NodeId).ConfigureAwait(false);

            // Only children with a mounted root are refreshed, using the mounted journal's id
            // rather than the shared root's.
            foreach (var child in children)
            {
                if (child.MountedRoot is not null)
                {
                    await RefreshAsync(child.MountedRoot.JournalId).ConfigureAwait(false);
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure stops the reload here and is only logged; entries refreshed before the
            // failure stay cached and the rest are filled on demand.
            _logger.LogDebug(ex, "Failed to refresh all journal permissions");
        }
    }
}
