using System.IO;

using EvriLix.CloudFilter.Interfaces;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.CloudFilter.Services;

internal class SyncRootIdentityProvider : ISyncRootIdentityProvider
{
    private readonly Shared.Contracts.Wrappers.IO.IFileOperationWrapper _fileOperationWrapper;
    private readonly ISyncRootPathProvider _syncRootPathProvider;
    private readonly IRalveRiaJournalInfo _journalInfo;

    public SyncRootIdentityProvider(
        Shared.Contracts.Wrappers.IO.IFileOperationWrapper fileOperationWrapper,
        ISyncRootPathProvider syncRootPathProvider,
        IRalveRiaJournalInfo journalInfo)
    {
        _fileOperationWrapper = fileOperationWrapper;
        _syncRootPathProvider = syncRootPathProvider;
        _journalInfo = journalInfo;
    }

    /// <summary>
    /// The volume handle and the directory handle are both disposed when this method returns.
    /// </summary>
    public SyncRootIdentity GetIdentity(string syncRootPath)
    {
        using SafeHandleReference volumeHandle = _syncRootPathProvider.GetSyncRootDriveHandle();
        // Zero desired access with full sharing lets the handle be opened for reading the USN
        // without blocking other users of the folder.
        using var hDir = _fileOperationWrapper.OpenHandle(syncRootPath, DesiredAccess.None, FileShare.ReadWrite | FileShare.Delete);

        // The folder's USN and the volume's journal id are read together, so a later scan can tell
        // if the journal was reset.
        var usnEntry = _fileOperationWrapper.GetUsn(hDir);
        var currentJournalId = _fileOperationWrapper.GetCurrentJournalId(volumeHandle);

        return new SyncRootIdentity
        {
            LastScannedUsn = usnEntry.Usn,
            LastScannedJournalId = currentJournalId,
            RootJournalId = _journalInfo.RootJournalId,
            SharedRootJournalId = _journalInfo.SharedRootJournalId
        };
    }
}
