/*
 * Declares placeholder and sync-root operations on open SafeHandles. They are generic over a
 * struct identity type T, which is written with each placeholder and returned in its info.
 * Placeholders are created in batches under a directory relative to the root. One form takes
 * FileTreeNode items and the other, V4, takes Node items.
 */
using System.Runtime.InteropServices;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.Shared.Contracts.CloudFilter;

public interface ICloudFilterApiBase<T>
    where T : struct
{
    void HydratePlaceholder(SafeHandle handle);

    /// <summary>
    /// Results are typed as FailedPlaceholderCreate entries, whereas CreatePlaceholdersV4 returns
    /// PlaceholderCreationResultV4 values.
    /// </summary>
    FailedPlaceholderCreate[] CreatePlaceholders(FileTreeNode[] files, string dirWithinRoot);

    PlaceholderCreationResultV4[] CreatePlaceholdersV4(Node[] items, string dirWithinRoot);

    void RevertPlaceholder(SafeHandle handle);

    bool HasCloudTag(SafeHandle handle);

    BasicPlaceholderInfo<T> GetBasicPlaceholderInfo(SafeHandle fileHandle);

    BasicPlaceholderInfo<T> TryGetBasicPlaceholderInfo(SafeHandle fileHandle);

    StandardPlaceholderInfo<T> GetStandardPlaceholderInfo(SafeHandle fileHandle);

    void ConvertToPlaceholder(SafeHandle fileHandle, T fileIdentity, bool markInSync);

    void UpdatePlaceholder(SafeHandle fileHandle, PlaceholderUpdateData<T> placeholderUpdateData);

    void SetPinState(SafeHandle fileHandle, FilePinState pinState, FilePinFlags pinFlags);

    void DehydratePlaceholder(SafeHandle fileHandle);

    void SetInSyncState(SafeHandle fileHandle, bool isInSync);

    StandardSyncRootInfo GetStandardSyncRootInfo(SafeHandle syncRootHandle);

    StandardSyncRootInfo GetStandardSyncRootInfo(string syncRootPath);

    void UpdateSyncRoot(SafeHandle syncRootHandle, SyncRootIdentity identity);
}
