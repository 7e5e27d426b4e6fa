/*
 * Wraps an ICloudFilterApiBase<TIdentity> and forwards every call to it unchanged. Before most
 * changing calls it adds a log line. For revert, convert, update and clearing the in-sync state it
 * also writes an own-operation entry to the activity log, tagged with the file id read from the
 * same handle. That entry is written before the inner call runs, so it exists even if that call
 * throws. Queries, HasCloudTag and SetPinState pass straight through without logging, and nothing
 * is caught, so results and exceptions of the wrapped API reach the caller as they are.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Logging;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.CloudFilter.Services;

/// <summary>
/// TIdentity is limited to value types; this class never inspects it and only passes it along or
/// formats it into log messages.
/// </summary>
public class CloudFilterApiLogger<TIdentity> : ICloudFilterApiBase<TIdentity>
    where TIdentity : struct
{
    /// <summary>
    /// The decorated API; every public method here ends by calling the same method on it with the
    /// same arguments.
    /// </summary>
    private readonly ICloudFilterApiBase<TIdentity> _cloudFilterApi;
    private readonly IActivityLog _activityLog;
    /// <summary>
    /// Used only by TryGetFileId to read a file id from a handle for activity-log entries.
    /// </summary>
    private readonly IFileOperationWrapper _fileOps;
    private readonly ILogger<CloudFilterApiLogger<TIdentity>> _logger;

    public CloudFilterApiLogger(
        ICloudFilterApiBase<TIdentity> cloudFilterApi,
        IActivityLog activityLog,
        IFileOperationWrapper fileOps,
        ILogger<CloudFilterApiLogger<TIdentity>> logger
    )
    {
        _cloudFilterApi = cloudFilterApi;
        _activityLog = activityLog;
        _fileOps = fileOps;
        _logger = logger;
    }

    public void HydratePlaceholder(SafeHandle handle)
    {
        _logger.LogDebug("{Name}: by handle", nameof(HydratePlaceholder));
        _cloudFilterApi.HydratePlaceholder(handle);
    }

    public BasicPlaceholderInfo<TIdentity> GetBasicPlaceholderInfo(SafeHandle fileHandle) =>
        _cloudFilterApi.GetBasicPlaceholderInfo(fileHandle);

    public BasicPlaceholderInfo<TIdentity> TryGetBasicPlaceholderInfo(SafeHandle fileHandle)
    {
        return _cloudFilterApi.TryGetBasicPlaceholderInfo(fileHandle);
    }

    public StandardPlaceholderInfo<TIdentity> GetStandardPlaceholderInfo(SafeHandle fileHandle) =>
        _cloudFilterApi.GetStandardPlaceholderInfo(fileHandle);

    public FailedPlaceholderCreate[] CreatePlaceholders(FileTreeNode[] files, string dirWithinRoot)
    {
        // The node list is joined from every node's ToString before LogDebug checks the level, so
        // this work happens on each call and grows with the array; a null array throws here,
        // before the inner call.
        _logger.LogDebug(
            "{Name}: dir: `{Dir}` nodes: {Nodes}",
            nameof(CreatePlaceholders),
            dirWithinRoot,
            string.Join(", ", files.Select(x => x.ToString()))
        );
        return _cloudFilterApi.CreatePlaceholders(files, dirWithinRoot);
    }

    public PlaceholderCreationResultV4[] CreatePlaceholdersV4(Node[] items, string dirWithinRoot)
    {
        // Doubled braces are literal in the interpolated string, so each item prints as an opening
        // brace, its name in backticks, a comma, its NodeId text and a closing brace; an item
        // named a.txt starts {`a.txt`, .
        _logger.LogDebug(
            "{Name}: dir: `{Dir}` nodes: {Nodes}",
            nameof(CreatePlaceholdersV4),
            dirWithinRoot,
            string.Join(", ", items.Select(x => $"{{`{x.Name}`, {x.NodeId.ToString()}}}"))
        );
        return _cloudFilterApi.CreatePlaceholdersV4(items, dirWithinRoot);
    }

    public void RevertPlaceholder(SafeHandle handle)
    {
        _logger.LogDebug("{Name}: by handle", nameof(RevertPlaceholder));

        // The file id is read from the handle and the activity entry written before the inner
        // revert runs, so the entry is recorded even when the revert throws.
        _activityLog.LogOwnOp(OwnOpType.FilterApi_RevertPlaceholder, TryGetFileId(handle));
        _cloudFilterApi.RevertPlaceholder(handle);
    }

    public void ConvertToPlaceholder(SafeHandle fileHandle, TIdentity fileIdentity, bool markInSync)
    {
        _logger.LogDebug(
            "{Name}: by handle. Identity: {Identity}, MarkInSync: {MarkInSync}",
            nameof(ConvertToPlaceholder),
            fileIdentity,
            markInSync
        );

        // Same order as RevertPlaceholder: id lookup and activity entry first, then the inner
        // conversion.
        _activityLog.LogOwnOp(OwnOpType.FilterApi_ConvertToPlaceholder, TryGetFileId(fileHandle));
        _cloudFilterApi.ConvertToPlaceholder(fileHandle, fileIdentity, markInSync);
    }

    public void UpdatePlaceholder(SafeHandle fileHandle, PlaceholderUpdateData<TIdentity> placeholderUpdateData)
    {
        _logger.LogDebug(
            "{Name}: by handle. Identity: {Identity}, Flags: {CfUpdateFlags}",
            nameof(UpdatePlaceholder),
            placeholderUpdateData.FileIdentity,
            placeholderUpdateData.UpdateFlags.ToString()
        );

        // Recorded for every update, whatever its flags, before the inner update is attempted.
        _activityLog.LogOwnOp(OwnOpType.FilterApi_UpdatePlaceholder, TryGetFileId(fileHandle));
        _cloudFilterApi.UpdatePlaceholder(fileHandle, placeholderUpdateData);
    }

    public void SetPinState(SafeHandle fileHandle, FilePinState pinState, FilePinFlags pinFlags) =>
        _cloudFilterApi.SetPinState(fileHandle, pinState, pinFlags);

    public void DehydratePlaceholder(SafeHandle fileHandle)
    {
        // Logged at Information rather than Debug, as UpdateSyncRoot is, so it still appears when
        // Debug output is filtered out.
        _logger.LogInformation("{Name}: by handle", nameof(DehydratePlaceholder));
        _cloudFilterApi.DehydratePlaceholder(fileHandle);
    }

    public void SetInSyncState(SafeHandle fileHandle, bool isInSync)
    {
        _logger.LogDebug("{Name}: by handle. InSync state: {IsInSync}", nameof(SetInSyncState), isInSync);
        // Only clearing the in-sync state is recorded, as FilterApi_DiscardData; passing true gets
        // the debug line alone.
        if (!isInSync)
        {
            _activityLog.LogOwnOp(OwnOpType.FilterApi_DiscardData, TryGetFileId(fileHandle));
        }

        _cloudFilterApi.SetInSyncState(fileHandle, isInSync);
    }

    public StandardSyncRootInfo GetStandardSyncRootInfo(SafeHandle syncRootHandle) =>
        _cloudFilterApi.GetStandardSyncRootInfo(syncRootHandle);

    public StandardSyncRootInfo GetStandardSyncRootInfo(string syncRootPath) =>
        _cloudFilterApi.GetStandardSyncRootInfo(syncRootPath);

    public void UpdateSyncRoot(SafeHandle syncRootHandle, SyncRootIdentity identity)
    {
        // Of the identity, only LastScannedUsn is written to the log.
        _logger.LogInformation(
            "{Name}: Usn: {Usn}",
            nameof(UpdateSyncRoot),
            identity.LastScannedUsn
        );
        _cloudFilterApi.UpdateSyncRoot(syncRootHandle, identity);
    }

    public bool HasCloudTag(SafeHandle handle)
    {
        return _cloudFilterApi.HasCloudTag(handle);
    }

    /// <summary>
    /// Any exception from the lookup gives default(FileId), so recording an operation never stops
    /// the operation itself; an activity entry carrying a default id means the id could not be
    /// read.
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
