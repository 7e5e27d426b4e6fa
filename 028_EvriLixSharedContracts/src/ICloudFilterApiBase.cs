/*
 * Wraps cloud filter placeholder operations over open SafeHandles. It is generic in a struct
 * identity type T, which the placeholder info, conversion and update calls use. Sync root info is
 * read by handle or by LocalPath.
 */
using System.Runtime.InteropServices;

using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface ICloudFilterApiBase<T> where T : struct
{
    void HydratePlaceholder(SafeHandle handle);
    /// <summary>
    /// There are two batch forms, both under one directory within the root. One takes FileTreeNode
    /// entries and returns FailedPlaceholderCreate records. The V4 form takes Node entries and
    /// returns PlaceholderCreationResultV4 records.
    /// </summary>
    FailedPlaceholderCreate[] CreatePlaceholders(FileTreeNode[] files, LocalPath dirWithinRoot);
    PlaceholderCreationResultV4[] CreatePlaceholdersV4(Node[] items, LocalPath dirWithinRoot);

    void RevertPlaceholder(SafeHandle handle);

    bool HasCloudTag(SafeHandle handle);

    /// <summary>
    /// Get information for the provided SafeHandle
    /// </summary>
    BasicPlaceholderInfo<T> GetBasicPlaceholderInfo(SafeHandle fileHandle);

    /// <summary>
    /// A Try counterpart of GetBasicPlaceholderInfo, with the same argument and return type.
    /// </summary>
    BasicPlaceholderInfo<T> TryGetBasicPlaceholderInfo(SafeHandle fileHandle);

    /// <summary>
    /// Get information for the provided SafeHandle
    /// </summary>
    StandardPlaceholderInfo<T> GetStandardPlaceholderInfo(SafeHandle fileHandle);

    void ConvertToPlaceholder(SafeHandle fileHandle, T fileIdentity, bool markInSync);

    void UpdatePlaceholder(SafeHandle fileHandle, PlaceholderUpdateData<T> placeholderUpdateData);

    void SetPinState(SafeHandle fileHandle, FilePinState pinState, FilePinFlags pinFlags);

    void DehydratePlaceholder(SafeHandle fileHandle);

    void SetInSyncState(SafeHandle fileHandle, bool isInSync);

    StandardSyncRootInfo GetStandardSyncRootInfo(SafeHandle syncRootHandle);

    StandardSyncRootInfo GetStandardSyncRootInfo(LocalPath syncRootPath);

    void UpdateSyncRoot(SafeHandle syncRootHandle, SyncRootIdentity identity);
}
