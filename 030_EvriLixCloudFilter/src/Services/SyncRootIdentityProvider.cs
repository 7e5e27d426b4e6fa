/*
 * Builds the identity record stored with the sync root and checks whether the registered record
 * still matches the current journal ids. GetIdentity opens the volume and the sync-root directory
 * and reads the directory's USN along with the volume's current USN journal id. It pairs these
 * with the root and shared-root journal ids from the journal info. IsRegisteredIdentityStale
 * compares those two ids against what the cloud filter API reports for the registered root.
 */
using System.IO;

using EvriLix.CloudFilter.Interfaces;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using ICloudFilterApiV4 = EvriLix.Shared.Contracts.ICloudFilterApiV4;
using IRalveRiaJournalInfo = EvriLix.Shared.Contracts.IRalveRiaJournalInfo;
using ISyncRootPathProvider = EvriLix.Shared.Contracts.ISyncRootPathProvider;

namespace EvriLix.CloudFilter.Services;

internal class SyncRootIdentityProvider : ISyncRootIdentityProvider
{
    private readonly Shared.Contracts.Wrappers.IO.IFileOperationWrapper _fileOperationWrapper;
    private readonly ISyncRootPathProvider _syncRootPathProvider;
    private readonly IRalveRiaJournalInfo _journalInfo;
    private readonly ICloudFilterApiV4 _cloudFilterApi;

    public SyncRootIdentityProvider(
        Shared.Contracts.Wrappers.IO.IFileOperationWrapper fileOperationWrapper,
        ISyncRootPathProvider syncRootPathProvider,
        IRalveRiaJournalInfo journalInfo,
        ICloudFilterApiV4 cloudFilterApi)
    {
        _fileOperationWrapper = fileOperationWrapper;
        _syncRootPathProvider = syncRootPathProvider;
        _journalInfo = journalInfo;
        _cloudFilterApi = cloudFilterApi;
    }

    /// <summary>
    /// The identity carries the root and shared-root journal ids, known once the key pair has been unlocked.
    /// </summary>
    public bool IsIdentityAvailable() =>
        _journalInfo.RootJournalId != Guid.Empty && _journalInfo.SharedRootJournalId != Guid.Empty;

    /// <summary>
    /// The registered sync root's identity is stale when its journal ids are not the current ones.
    /// </summary>
    public bool IsRegisteredIdentityStale()
    {
        // While either id is still empty, this reports not stale instead of comparing the
        // registration against empty ids.
        if (!IsIdentityAvailable())
        {
            return false;
        }

        var registered = _cloudFilterApi.GetStandardSyncRootInfo(_syncRootPathProvider.GetRootPath()).SyncRootIdentity;
        // A difference in either id makes the identity stale. For example, a matching root id with
        // a different shared-root id returns true.
        return registered.RootJournalId != _journalInfo.RootJournalId
            || registered.SharedRootJournalId != _journalInfo.SharedRootJournalId;
    }

    public SyncRootIdentity GetIdentity(string syncRootPath)
    {
        using SafeHandleReference volumeHandle = _syncRootPathProvider.GetSyncRootDriveHandle();
        // No access rights are requested because the handle is only used for metadata queries. The
        // share flags leave other openers free to read, write or delete, and both handles are
        // disposed when the method returns.
        using var hDir = _fileOperationWrapper.OpenHandle(syncRootPath, DesiredAccess.None, FileShare.ReadWrite | FileShare.Delete);

        var usnEntry = _fileOperationWrapper.GetUsn(hDir);
        // A USN is only meaningful within the journal that issued it, so the current journal id is
        // stored with it.
        var currentJournalId = _fileOperationWrapper.GetCurrentJournalId(volumeHandle);

        // Availability is not checked here, so calling this before the ids are known stores
        // Guid.Empty for both.
        return new SyncRootIdentity
        {
            LastScannedUsn = usnEntry.Usn,
            LastScannedJournalId = currentJournalId,
            RootJournalId = _journalInfo.RootJournalId,
            SharedRootJournalId = _journalInfo.SharedRootJournalId
        };
    }
}
