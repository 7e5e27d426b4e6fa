/*
 * Adapts an inner cloud filter API, fixed to FileIdentity, to the path-based ICloudFilterApi
 * interface. Each path overload opens a handle through the file operation wrapper and passes it to
 * the matching handle call of the inner API. The using declaration closes that handle when the
 * method returns or throws. Calls that change file content open for read and write with no
 * sharing, while state and query calls open with no access and leave others free to use the file.
 * The handle overloads forward unchanged, so their callers own and close those handles.
 */
using System.Runtime.InteropServices;
using System.Security.Principal;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.CloudFilter;

class CloudFilterApiV3(
    ICloudFilterApiBase<FileIdentity> inner,
    IFileOperationWrapper fileOps
) : ICloudFilterApi
{
    private readonly ICloudFilterApiBase<FileIdentity> _inner = inner;
    private readonly IFileOperationWrapper _fileOps = fileOps;

    public void HydratePlaceholder(string placeholderPath)
    {
        // With empty access and ReadWrite sharing, this open does not block other readers or
        // writers. The positional false is the requestOplock argument, as named in the other
        // opens.
        using var handle = _fileOps.OpenHandle(
            placeholderPath,
            accessMode: DesiredAccess.Empty,
            shareMode: FileShare.ReadWrite,
            false
        );
        _inner.HydratePlaceholder(handle);
    }

    public void DehydratePlaceholder(string placeholderPath)
    {
        // Read and write access with FileShare.None makes the open fail if the file is already
        // open in a conflicting way. No other handle can then be opened until this one is closed.
        using var handle = _fileOps.OpenHandle(
            placeholderPath,
            accessMode: DesiredAccess.GenericRead | DesiredAccess.GenericWrite,
            shareMode: FileShare.None,
            requestOplock: false
        );
        _inner.DehydratePlaceholder(handle);
    }

    public void SetInSyncState(string placeholderPath, bool isInSync)
    {
        using var handle = _fileOps.OpenHandle(
            placeholderPath,
            accessMode: DesiredAccess.Empty,
            shareMode: FileShare.ReadWrite,
            false
        );
        _inner.SetInSyncState(handle, isInSync);
    }

    public void SetPinState(string placeholderPath, FilePinState pinState, FilePinFlags pinFlags)
    {
        using var handle = _fileOps.OpenHandle(
            placeholderPath,
            accessMode: DesiredAccess.Empty,
            shareMode: FileShare.ReadWrite,
            false
        );
        _inner.SetPinState(handle, pinState, pinFlags);
    }

    public void UpdatePlaceholder(string placeholderPath, PlaceholderUpdateData<FileIdentity> placeholderUpdateData)
    {
        // The modes follow PerformDehydration. When it is true, the handle gets
        // GenericRead|GenericWrite and FileShare.None, as in DehydratePlaceholder. When it is
        // false, the handle gets Empty access and ReadWrite sharing, as in SetInSyncState.
        var accessMode = placeholderUpdateData.PerformDehydration ? (DesiredAccess.GenericRead | DesiredAccess.GenericWrite) : DesiredAccess.Empty;
        var shareMode = placeholderUpdateData.PerformDehydration ? FileShare.None : FileShare.ReadWrite;

        using var handle = _fileOps.OpenHandle(
            placeholderPath,
            accessMode: accessMode,
            shareMode: shareMode,
            requestOplock: false
        );
        _inner.UpdatePlaceholder(handle, placeholderUpdateData);
    }

    public void ConvertToPlaceholder(string filePath, FileIdentity fileIdentity, bool markInSync)
    {
        // Conversion and revert (below) use the same exclusive read/write open as dehydration.
        using var handle = _fileOps.OpenHandle(
            filePath,
            accessMode: DesiredAccess.GenericRead | DesiredAccess.GenericWrite,
            shareMode: FileShare.None,
            requestOplock: false
        );
        _inner.ConvertToPlaceholder(handle, fileIdentity, markInSync);
    }

    public void RevertPlaceholder(string filePath)
    {
        using var handle = _fileOps.OpenHandle(
            filePath,
            accessMode: DesiredAccess.GenericRead | DesiredAccess.GenericWrite,
            shareMode: FileShare.None,
            requestOplock: false
        );
        _inner.RevertPlaceholder(handle);
    }

    public bool HasCloudTag(string filePath)
    {
        // Query opens also share Delete, so holding this handle does not stop others from deleting
        // or renaming the file.
        using var handle = _fileOps.OpenHandle(
            filePath,
            accessMode: DesiredAccess.Empty,
            shareMode: FileShare.Read | FileShare.Write | FileShare.Delete,
            requestOplock: false
        );
        return _inner.HasCloudTag(handle);
    }

    public BasicPlaceholderInfo<FileIdentity> GetBasicPlaceholderInfo(string placeholderPath)
    {
        using var handle = _fileOps.OpenHandle(
            placeholderPath,
            accessMode: DesiredAccess.Empty,
            shareMode: FileShare.Read | FileShare.Write | FileShare.Delete,
            requestOplock: false
        );
        return _inner.GetBasicPlaceholderInfo(handle);
    }

    /// <summary>
    /// From here on the members take a handle or sync root path and pass straight to the inner API,
    /// opening and closing nothing.
    /// </summary>
    public void HydratePlaceholder(SafeHandle handle)
    {
        _inner.HydratePlaceholder(handle);
    }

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

    public BasicPlaceholderInfo<FileIdentity> GetBasicPlaceholderInfo(SafeHandle fileHandle)
    {
        return _inner.GetBasicPlaceholderInfo(fileHandle);
    }

    public BasicPlaceholderInfo<FileIdentity> TryGetBasicPlaceholderInfo(SafeHandle fileHandle)
    {
        return _inner.TryGetBasicPlaceholderInfo(fileHandle);
    }

    public StandardPlaceholderInfo<FileIdentity> GetStandardPlaceholderInfo(SafeHandle fileHandle)
    {
        return _inner.GetStandardPlaceholderInfo(fileHandle);
    }

    public void ConvertToPlaceholder(SafeHandle fileHandle, FileIdentity fileIdentity, bool markInSync)
    {
        _inner.ConvertToPlaceholder(fileHandle, fileIdentity, markInSync);
    }

    public void UpdatePlaceholder(SafeHandle fileHandle, PlaceholderUpdateData<FileIdentity> placeholderUpdateData)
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

    public StandardSyncRootInfo GetStandardSyncRootInfo(LocalPath syncRootPath)
    {
        return _inner.GetStandardSyncRootInfo(syncRootPath);
    }

    public void UpdateSyncRoot(SafeHandle syncRootHandle, SyncRootIdentity identity)
    {
        _inner.UpdateSyncRoot(syncRootHandle, identity);
    }
}
