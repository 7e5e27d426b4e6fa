/*
 * Turns path-based placeholder calls into handle-based ones. Each path method opens the file as a
 * SafeWin32FileHandle, calls the matching method of the inner ICloudFilterApiBase<FileIdentity>,
 * and disposes the handle when the method returns or throws. Access and sharing are chosen per
 * operation. Calls that only touch placeholder state open with no data access and shared
 * read/write. Dehydrate, convert, revert and a dehydrating update ask for read/write access with
 * FileShare.None. Handle-based and sync-root members forward straight to the inner API, and the
 * caller keeps ownership of any handle it passes.
 */
using System.Runtime.InteropServices;
using System.Security.Principal;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Utility.Handles;
using FileShare = System.IO.FileShare;

namespace EvriLix.CloudFilter.Services;

/// <summary>
/// A thin wrapper around Cloud Filter API that provides path-based methods via ICloudFilterApi
/// It calls into ICloudFilterApiBase{FileIdentity} methods after opening requested files
/// </summary>
/// <param name="inner"> The Cloud Filter APIs to wrap </param>
internal class CloudFilterApiV3(ICloudFilterApiBase<FileIdentity> inner) : ICloudFilterApi
{
    /// <summary>
    /// The only state; set from the primary-constructor argument and used by every member.
    /// </summary>
    private readonly ICloudFilterApiBase<FileIdentity> _inner = inner;

    public void HydratePlaceholder(string placeholderPath)
    {
        // Opened with DesiredAccess.None and shared read/write, so other readers and writers of
        // the file are not refused while this handle is open.
        using var handle = new SafeWin32FileHandle(
            placeholderPath,
            DesiredAccess.None,
            FileShare.ReadWrite
        );
        _inner.HydratePlaceholder(handle);
    }

    public void DehydratePlaceholder(string placeholderPath)
    {
        // Exclusive open: read/write access with FileShare.None, the same combination
        // UpdatePlaceholder switches to when it dehydrates.
        using var handle = new SafeWin32FileHandle(
            placeholderPath,
            DesiredAccess.GenericRead | DesiredAccess.GenericWrite,
            FileShare.None
        );
        _inner.DehydratePlaceholder(handle);
    }

    public void SetInSyncState(string placeholderPath, bool isInSync)
    {
        using var handle = new SafeWin32FileHandle(
            placeholderPath,
            DesiredAccess.None,
            FileShare.ReadWrite
        );
        _inner.SetInSyncState(handle, isInSync);
    }

    public void SetPinState(string placeholderPath, FilePinState pinState, FilePinFlags pinFlags)
    {
        using var handle = new SafeWin32FileHandle(
            placeholderPath,
            DesiredAccess.None,
            FileShare.ReadWrite
        );
        _inner.SetPinState(handle, pinState, pinFlags);
    }

    public void UpdatePlaceholder(
        string placeholderPath,
        PlaceholderUpdateData<FileIdentity> placeholderUpdateData
    )
    {
        // The defaults match the state-only calls. With PerformDehydration false, the file opens
        // with None and ReadWrite. With true, it opens with GenericRead|GenericWrite and
        // FileShare.None, as DehydratePlaceholder does.
        var desiredAccess = DesiredAccess.None;
        var fileShare = FileShare.ReadWrite;

        if (placeholderUpdateData.PerformDehydration)
        {
            desiredAccess = DesiredAccess.GenericRead | DesiredAccess.GenericWrite;
            fileShare = FileShare.None;
        }

        // using var keeps the handle open until the method ends, that is, until after the inner
        // update has returned or thrown.
        using var handle = new SafeWin32FileHandle(placeholderPath, desiredAccess, fileShare);
        _inner.UpdatePlaceholder(handle, placeholderUpdateData);
    }

    public void ConvertToPlaceholder(string filePath, FileIdentity fileIdentity, bool markInSync)
    {
        // Conversion takes the same exclusive read/write open as dehydration.
        using var handle = new SafeWin32FileHandle(
            filePath,
            DesiredAccess.GenericRead | DesiredAccess.GenericWrite,
            FileShare.None
        );
        _inner.ConvertToPlaceholder(handle, fileIdentity, markInSync);
    }

    public void RevertPlaceholder(string filePath)
    {
        // Revert also opens exclusively with read/write access.
        using var handle = new SafeWin32FileHandle(
            filePath,
            DesiredAccess.GenericRead | DesiredAccess.GenericWrite,
            FileShare.None
        );
        _inner.RevertPlaceholder(handle);
    }

    public bool HasCloudTag(string filePath)
    {
        // Read-only probe: sharing adds Delete to read and write, so this open does not refuse
        // another party's delete or rename of the file, unlike the ReadWrite-only opens above.
        using var handle = new SafeWin32FileHandle(
            filePath,
            DesiredAccess.None,
            FileShare.Read | FileShare.Write | FileShare.Delete
        );
        return _inner.HasCloudTag(handle);
    }

    public BasicPlaceholderInfo<FileIdentity> GetBasicPlaceholderInfo(string placeholderPath)
    {
        // Same permissive open as HasCloudTag; the info is read before the handle is disposed.
        using var handle = new SafeWin32FileHandle(
            placeholderPath,
            DesiredAccess.None,
            FileShare.Read | FileShare.Write | FileShare.Delete
        );
        return _inner.GetBasicPlaceholderInfo(handle);
    }

    /// <summary>
    /// The handle overloads below neither open nor dispose anything; the handle stays the caller's.
    /// </summary>
    public void HydratePlaceholder(SafeHandle handle) => _inner.HydratePlaceholder(handle);

    public FailedPlaceholderCreate[] CreatePlaceholders(
        FileTreeNode[] files,
        string dirWithinRoot
    ) => _inner.CreatePlaceholders(files, dirWithinRoot);

    public EvriLix.Shared.Data.PlaceholderCreationResultV4[] CreatePlaceholdersV4(
        EvriLix.Shared.Data.Node[] items,
        string dirWithinRoot
    ) => _inner.CreatePlaceholdersV4(items, dirWithinRoot);

    public void RevertPlaceholder(SafeHandle handle) => _inner.RevertPlaceholder(handle);

    public bool HasCloudTag(SafeHandle handle) => _inner.HasCloudTag(handle);

    public BasicPlaceholderInfo<FileIdentity> GetBasicPlaceholderInfo(SafeHandle fileHandle) =>
        _inner.GetBasicPlaceholderInfo(fileHandle);

    public BasicPlaceholderInfo<FileIdentity> TryGetBasicPlaceholderInfo(SafeHandle fileHandle) =>
        _inner.TryGetBasicPlaceholderInfo(fileHandle);

    public StandardPlaceholderInfo<FileIdentity> GetStandardPlaceholderInfo(
        SafeHandle fileHandle
    ) => _inner.GetStandardPlaceholderInfo(fileHandle);

    public void ConvertToPlaceholder(
        SafeHandle fileHandle,
        FileIdentity fileIdentity,
        bool markInSync
    ) => _inner.ConvertToPlaceholder(fileHandle, fileIdentity, markInSync);

    public void UpdatePlaceholder(
        SafeHandle fileHandle,
        PlaceholderUpdateData<FileIdentity> placeholderUpdateData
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
}
