/*
 * Exposes the inner ICloudFilterApiBase<FileIdentityV4> as ICloudFilterApiV4 by forwarding every
 * member with its arguments unchanged. No member opens a file, logs or catches an exception.
 * Handles come from the caller and stay owned by it, and results and exceptions of the inner API
 * reach the caller as they are. Placeholder creation is offered both from FileTreeNode arrays and
 * from Node arrays.
 */
using System.Runtime.InteropServices;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.Shared.Utility.Handles;
using FileShare = System.IO.FileShare;

namespace EvriLix.CloudFilter.Services;

/// <summary>
/// A wrapper around Cloud Filter API that provides handle-based methods via ICloudFilterApiV4
/// It calls into ICloudFilterApiBase methods
/// </summary>
internal class CloudFilterApiV4 : ICloudFilterApiV4
{
    /// <summary>
    /// The only state: set once in the constructor and never replaced.
    /// </summary>
    private readonly ICloudFilterApiBase<FileIdentityV4> _inner;

    public CloudFilterApiV4(ICloudFilterApiBase<FileIdentityV4> inner)
    {
        _inner = inner;
    }

    #region Handle-based ccl

    public void HydratePlaceholder(SafeHandle handle) => _inner.HydratePlaceholder(handle);

    #endregion

    #region New methods

    /// <summary>
    /// Creation from FileTreeNode arrays reports failures as FailedPlaceholderCreate entries.
    /// </summary>
    public FailedPlaceholderCreate[] CreatePlaceholders(
        FileTreeNode[] files,
        string dirWithinRoot
    ) => _inner.CreatePlaceholders(files, dirWithinRoot);

    /// <summary>
    /// Node-based creation returns PlaceholderCreationResultV4 entries instead of failure records.
    /// </summary>
    public PlaceholderCreationResultV4[] CreatePlaceholdersV4(Node[] items, string dirWithinRoot) =>
        _inner.CreatePlaceholdersV4(items, dirWithinRoot);

    public void RevertPlaceholder(SafeHandle handle) => _inner.RevertPlaceholder(handle);

    public bool HasCloudTag(SafeHandle handle) => _inner.HasCloudTag(handle);

    public BasicPlaceholderInfo<FileIdentityV4> GetBasicPlaceholderInfo(SafeHandle fileHandle) =>
        _inner.GetBasicPlaceholderInfo(fileHandle);

    public BasicPlaceholderInfo<FileIdentityV4> TryGetBasicPlaceholderInfo(SafeHandle fileHandle) =>
        _inner.TryGetBasicPlaceholderInfo(fileHandle);

    public StandardPlaceholderInfo<FileIdentityV4> GetStandardPlaceholderInfo(
        SafeHandle fileHandle
    ) => _inner.GetStandardPlaceholderInfo(fileHandle);

    public void ConvertToPlaceholder(
        SafeHandle fileHandle,
        FileIdentityV4 fileIdentity,
        bool markInSync
    ) => _inner.ConvertToPlaceholder(fileHandle, fileIdentity, markInSync);

    public void UpdatePlaceholder(
        SafeHandle fileHandle,
        PlaceholderUpdateData<FileIdentityV4> placeholderUpdateData
    ) => _inner.UpdatePlaceholder(fileHandle, placeholderUpdateData);

    public void SetPinState(
        SafeHandle fileHandle,
        FilePinState pinState,
        FilePinFlags pinFlags
    ) => _inner.SetPinState(fileHandle, pinState, pinFlags);

    public void DehydratePlaceholder(SafeHandle fileHandle) =>
        _inner.DehydratePlaceholder(fileHandle);

    public void SetInSyncState(SafeHandle fileHandle, bool isInSync) =>
        _inner.SetInSyncState(fileHandle, isInSync);

    public StandardSyncRootInfo GetStandardSyncRootInfo(SafeHandle syncRootHandle) =>
        _inner.GetStandardSyncRootInfo(syncRootHandle);

    /// <summary>
    /// Takes a path but forwards it as is; no handle is opened here.
    /// </summary>
    public StandardSyncRootInfo GetStandardSyncRootInfo(string syncRootPath) =>
        _inner.GetStandardSyncRootInfo(syncRootPath);

    public void UpdateSyncRoot(SafeHandle syncRootHandle, SyncRootIdentity identity) =>
        _inner.UpdateSyncRoot(syncRootHandle, identity);

    #endregion
}
