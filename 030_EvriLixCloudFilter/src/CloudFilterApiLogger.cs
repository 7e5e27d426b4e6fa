/*
 * Wraps another cloud filter API with the same interface, forwarding every argument to it and
 * returning its result unchanged. Around some calls it writes a log message. Before the revert,
 * convert, update and mark-out-of-sync calls, it also records the operation in the activity log,
 * tagged with the file id read from the handle. Reading that id never throws, so a handle whose id
 * can't be read still reaches the wrapped call.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.CloudFilter;

public class CloudFilterApiLogger<TIdentity>(
    ICloudFilterApiBase<TIdentity> cloudFilterApi,
    IActivityLog activityLog,
    IFileOperationWrapper fileOps,
    ILogger<CloudFilterApiLogger<TIdentity>> logger
) : ICloudFilterApiBase<TIdentity> where TIdentity : struct
{
    private readonly ICloudFilterApiBase<TIdentity> _cloudFilterApi = cloudFilterApi;
    private readonly IActivityLog _activityLog = activityLog;
    private readonly IFileOperationWrapper _fileOps = fileOps;
    private readonly ILogger<CloudFilterApiLogger<TIdentity>> _logger = logger;

    public void HydratePlaceholder(SafeHandle handle)
    {
        _logger.LogDebug("{Name}: by handle", nameof(HydratePlaceholder));
        _cloudFilterApi.HydratePlaceholder(handle);
    }

    public BasicPlaceholderInfo<TIdentity> GetBasicPlaceholderInfo(SafeHandle fileHandle)
    {
        return _cloudFilterApi.GetBasicPlaceholderInfo(fileHandle);
    }

    public BasicPlaceholderInfo<TIdentity> TryGetBasicPlaceholderInfo(SafeHandle fileHandle)
    {
        return _cloudFilterApi.TryGetBasicPlaceholderInfo(fileHandle);
    }

    public StandardPlaceholderInfo<TIdentity> GetStandardPlaceholderInfo(SafeHandle fileHandle)
    {
        return _cloudFilterApi.GetStandardPlaceholderInfo(fileHandle);
    }

    public FailedPlaceholderCreate[] CreatePlaceholders(FileTreeNode[] files, LocalPath dirWithinRoot)
    {
        // Each node is formatted with its own ToString and the results are joined with ", ". The
        // joined string is built on every call, whatever the enabled log level.
        _logger.LogDebug("{Name}: dir: `{Dir}` nodes: {Nodes}", nameof(CreatePlaceholders), dirWithinRoot, string.Join(", ", files.Select(x => $"{x}")));
        return _cloudFilterApi.CreatePlaceholders(files, dirWithinRoot);
    }

    public PlaceholderCreationResultV4[] CreatePlaceholdersV4(Node[] items, LocalPath dirWithinRoot)
    {
        // The doubled braces in the interpolated string are literal braces, so an item named a.txt
        // with node id 7 is logged as {`a.txt`, 7}.
        _logger.LogDebug("{Name}: dir: `{Dir}` nodes: {Nodes}", nameof(CreatePlaceholdersV4), dirWithinRoot, string.Join(", ", items.Select(x => $"{{`{x.Name}`, {x.NodeId}}}")));
        return _cloudFilterApi.CreatePlaceholdersV4(items, dirWithinRoot);
    }

    public void RevertPlaceholder(SafeHandle handle)
    {
        _logger.LogDebug("{Name}: by handle", nameof(RevertPlaceholder));
        // The activity entry is written before the wrapped call, so it exists even if the revert
        // then throws. The file id is also read before the revert changes the file.
        _activityLog.LogOwnOp(OwnOpType.OwnOpRevert, TryGetFileId(handle));
        _cloudFilterApi.RevertPlaceholder(handle);
    }

    public void ConvertToPlaceholder(SafeHandle fileHandle, TIdentity fileIdentity, bool markInSync)
    {
        _logger.LogDebug("{Name}: by handle. Identity: {Identity}, MarkInSync: {MarkInSync}", nameof(ConvertToPlaceholder), fileIdentity, markInSync);
        _activityLog.LogOwnOp(OwnOpType.OwnOpConvertToPlaceholder, TryGetFileId(fileHandle));
        _cloudFilterApi.ConvertToPlaceholder(fileHandle, fileIdentity, markInSync);
    }

    public void UpdatePlaceholder(SafeHandle fileHandle, PlaceholderUpdateData<TIdentity> placeholderUpdateData)
    {
        // UpdateFlags is converted to its enum name text, so combined flags appear by name rather
        // than as a number.
        _logger.LogDebug("{Name}: by handle. Identity: {Identity}, Flags: {CfUpdateFlags}", nameof(UpdatePlaceholder), placeholderUpdateData.FileIdentity, placeholderUpdateData.UpdateFlags.ToString());
        _activityLog.LogOwnOp(OwnOpType.OwnOpUpdatePlaceholder, TryGetFileId(fileHandle));
        _cloudFilterApi.UpdatePlaceholder(fileHandle, placeholderUpdateData);
    }

    public void SetPinState(SafeHandle fileHandle, FilePinState pinState, FilePinFlags pinFlags)
    {
        _cloudFilterApi.SetPinState(fileHandle, pinState, pinFlags);
    }

    public void DehydratePlaceholder(SafeHandle fileHandle)
    {
        // Dehydration logs at Information rather than Debug, so it appears whenever the
        // Information level is enabled.
        _logger.LogInformation("{Name}: by handle", nameof(DehydratePlaceholder));
        _cloudFilterApi.DehydratePlaceholder(fileHandle);
    }

    public void SetInSyncState(SafeHandle fileHandle, bool isInSync)
    {
        _logger.LogDebug("{Name}: by handle. InSync state: {IsInSync}", nameof(SetInSyncState), isInSync);
        // Only the change to out of sync is recorded. Setting a file in sync is forwarded without
        // an activity entry.
        if (!isInSync)
        {
            _activityLog.LogOwnOp(OwnOpType.OwnOpMarkOutOfSync, TryGetFileId(fileHandle));
        }
        _cloudFilterApi.SetInSyncState(fileHandle, isInSync);
    }

    public StandardSyncRootInfo GetStandardSyncRootInfo(SafeHandle syncRootHandle)
    {
        return _cloudFilterApi.GetStandardSyncRootInfo(syncRootHandle);
    }

    public StandardSyncRootInfo GetStandardSyncRootInfo(LocalPath syncRootPath)
    {
        return _cloudFilterApi.GetStandardSyncRootInfo(syncRootPath);
    }

    public void UpdateSyncRoot(SafeHandle syncRootHandle, SyncRootIdentity identity)
    {
        _logger.LogInformation("{Name}: Usn: {Usn}", nameof(UpdateSyncRoot), identity.LastScannedUsn);
        _cloudFilterApi.UpdateSyncRoot(syncRootHandle, identity);
    }

    public bool HasCloudTag(SafeHandle handle)
    {
        return _cloudFilterApi.HasCloudTag(handle);
    }

    /// <summary>
    /// Any exception from reading the id is caught and the default FileId is returned. The activity
    /// entry then carries that default id, and the operation goes on instead of failing.
    /// </summary>
    private FileId TryGetFileId(SafeHandle handle)
    {
        try
        {
            return _fileOps.GetFileId(handle);
        }
        catch
        {
            return default;
        }
    }
}
