/*
 * Exposes an inner cloud filter API, fixed to FileIdentityV4, through the ICloudFilterApiV4
 * interface. Every member forwards its arguments to the inner instance and returns its result
 * unchanged. Unlike the FileIdentity adapter, it opens no files, so callers supply and close their
 * own handles.
 */
using System.Runtime.InteropServices;
using System.Security.Principal;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.CloudFilter;

/// <summary>
/// The only state is the inner instance, set once in the constructor and never replaced.
/// </summary>
class CloudFilterApiV4(
    ICloudFilterApiBase<FileIdentityV4> inner
) : ICloudFilterApiV4
{
    private readonly ICloudFilterApiBase<FileIdentityV4> _inner = inner;

    public void HydratePlaceholder(SafeHandle handle)
    {
        _inner.HydratePlaceholder(handle);
    }

    /// <summary>
    /// Both creation methods return the inner array itself rather than a copy, so callers see
    /// exactly what the inner API produced.
    /// </summary>
    public FailedPlaceholderCreate[] CreatePlaceholders(FileTreeNode[] files, LocalPath dirWithinRoot)
    {
        return _inner.CreatePlaceholders(files, dirWithinRoot);
    }

    public PlaceholderCreationResultV4[] CreatePlaceholdersV4(Node[] items, LocalPath dirWithinRoot)
    {
        return _inner.CreatePlaceholdersV4(items, dirWithinRoot);
    }

    public void RevertPlaceholder(SafeHandle handle)
    {
        _inner.RevertPlaceholder(handle);
    }

    public bool HasCloudTag(SafeHandle handle)
    {
        return _inner.HasCloudTag(handle);
    }

    public BasicPlaceholderInfo<FileIdentityV4> GetBasicPlaceholderInfo(SafeHandle fileHandle)
    {
        return _inner.GetBasicPlaceholderInfo(fileHandle);
    }

    public BasicPlaceholderInfo<FileIdentityV4> TryGetBasicPlaceholderInfo(SafeHandle fileHandle)
    {
        return _inner.TryGetBasicPlaceholderInfo(fileHandle);
    }

    public StandardPlaceholderInfo<FileIdentityV4> GetStandardPlaceholderInfo(SafeHandle fileHandle)
    {
        return _inner.GetStandardPlaceholderInfo(fileHandle);
    }

    /// <summary>
    /// The FileIdentityV4 value is passed as given, so any validation of it happens in the inner
    /// API.
    /// </summary>
    public void ConvertToPlaceholder(SafeHandle fileHandle, FileIdentityV4 fileIdentity, bool markInSync)
    {
        _inner.ConvertToPlaceholder(fileHandle, fileIdentity, markInSync);
    }

    public void UpdatePlaceholder(SafeHandle fileHandle, PlaceholderUpdateData<FileIdentityV4> placeholderUpdateData)
    {
        _inner.UpdatePlaceholder(fileHandle, placeholderUpdateData);
    }

    public void SetPinState(SafeHandle fileHandle, FilePinState pinState, FilePinFlags pinFlags)
    {
        _inner.SetPinState(fileHandle, pinState, pinFlags);
    }

    public void DehydratePlaceholder(SafeHandle fileHandle)
    {
        _inner.DehydratePlaceholder(fileHandle);
    }

    public void SetInSyncState(SafeHandle fileHandle, bool isInSync)
    {
        _inner.SetInSyncState(fileHandle, isInSync);
    }

    public StandardSyncRootInfo GetStandardSyncRootInfo(SafeHandle syncRootHandle)
    {
        return _inner.GetStandardSyncRootInfo(syncRootHandle);
    }

    /// <summary>
    /// This overload takes a LocalPath instead of a handle. It is passed through, so any opening of
    /// the sync root happens inside the inner API.
    /// </summary>
    public StandardSyncRootInfo GetStandardSyncRootInfo(LocalPath syncRootPath)
    {
        return _inner.GetStandardSyncRootInfo(syncRootPath);
    }

    public void UpdateSyncRoot(SafeHandle syncRootHandle, SyncRootIdentity identity)
    {
        _inner.UpdateSyncRoot(syncRootHandle, identity);
    }
}
