/*
 * Wraps the Windows Cloud Files API for placeholder files and sync roots, turning managed records
 * into native structs and back, with an identity blob of struct type `T` marshalled inline. Most
 * calls turn a failing HRESULT into an exception; a few specific codes instead become null or an
 * early return. Each reader allocates an unmanaged buffer sized for the native info struct plus a
 * trailing identity, asks the API to fill it, then marshals the fixed header and the identity
 * found at its field offset. Placeholder creation has two paths: one built from disposable
 * per-item wrappers, and one built from pinned pooled arrays whose pointers are only valid inside
 * the `fixed` block around `CfCreatePlaceholders`. Every path string first goes through
 * `ForCfApi`, which rejects remote drives.
 */
using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

using Microsoft.Win32.SafeHandles;

using R3;

using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Storage.CloudFilters;

using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.Shared.Utility.Handles;

namespace EvriLix.CloudFilter;

[ExcludeFromCodeCoverage]
internal class CloudFilterApi<T> : ICloudFilterApiBase<T>
    where T : struct
{
    /// <summary>
    /// The readers treat this code and the next as non-fatal: a handle that is not a placeholder,
    /// and a stored identity that does not fit the supplied buffer.
    /// </summary>
    private const int HRESULT_NOT_A_CLOUD_FILE = unchecked((int)0x80070178);
    private const int HRESULT_MORE_DATA = unchecked((int)0x800700EA);

    /// <summary>
    /// Identity capacity of the larger retry buffer that `GetStandardPlaceholderInfo` allocates
    /// after its first call reports more data.
    /// </summary>
    private const int MaxStorableIdentitySize = 4 * 1024;

    /// <summary>
    /// Identity capacity of the first read buffer, which is whichever is larger of `T` and
    /// `FileIdentityV4`. A stored V4 identity therefore still fits when `T` is a smaller struct, so
    /// the length check after the call can see the real length instead of stopping at the more-data
    /// code.
    /// </summary>
    private static int ReadableIdentitySize => Math.Max(Marshal.SizeOf<T>(), Marshal.SizeOf<FileIdentityV4>());

    /// <summary>
    /// The identity is copied into unmanaged memory that is freed when the method returns, after
    /// the native call has used it. A null metadata record is passed to the API as null rather than
    /// mapped.
    /// </summary>
    public void UpdatePlaceholder(SafeHandle fileHandle, PlaceholderUpdateData<T> placeholderUpdateData)
    {
        using UnmanagedStruct<T> identityArray = new(placeholderUpdateData.FileIdentity);

        PInvoke.CfUpdatePlaceholder(
            fileHandle,
            placeholderUpdateData.FileMetadata == null ? null : Mapper.ToCfFsMetadata(placeholderUpdateData.FileMetadata),
            identityArray,
            default,
            Mapper.ToCfUpdateFlags(placeholderUpdateData.UpdateFlags)).ThrowOnFailure();

        // The pin state is reset to Unspecified on the same handle before the dehydrate call, so
        // the dehydration runs against an unpinned file.
        if (placeholderUpdateData.PerformDehydration)
        {
            this.SetPinState(fileHandle, FilePinState.Unspecified, FilePinFlags.FilePinFlagBlockDehydration);
            this.DehydratePlaceholder(fileHandle);
        }
    }

    public void DehydratePlaceholder(SafeHandle fileHandle)
    {
        // Offset 0 with length -1 covers the whole file, and the work is requested in the
        // background.
        PInvoke.CfDehydratePlaceholder(
            fileHandle,
            0,
            -1,
            CF_DEHYDRATE_FLAGS.CF_DEHYDRATE_FLAG_BACKGROUND).ThrowOnFailure();
    }

    public void ConvertToPlaceholder(SafeHandle fileHandle, T fileIdentity, bool markInSync)
    {
        using UnmanagedStruct<T> identityArray = new(fileIdentity);

        PInvoke.CfConvertToPlaceholder(
            fileHandle,
            identityArray,
            markInSync
                ? CF_CONVERT_FLAGS.CF_CONVERT_FLAG_MARK_IN_SYNC
                : CF_CONVERT_FLAGS.CF_CONVERT_FLAG_NONE).ThrowOnFailure();
    }

    /// <summary>
    /// Returns null both for a file that is not a placeholder and for an identity too large for the
    /// buffer. The length check only runs when `T` is `FileIdentityV4`; for any other `T` the
    /// identity bytes are read whatever length was stored.
    /// </summary>
    public unsafe BasicPlaceholderInfo<T>? GetBasicPlaceholderInfo(SafeHandle fileHandle)
    {
        using UnmanagedMemory buffer = new(CF_PLACEHOLDER_BASIC_INFO.SizeOf(ReadableIdentitySize));

        HRESULT result = PInvoke.CfGetPlaceholderInfo(
            fileHandle,
            CF_PLACEHOLDER_INFO_CLASS.CF_PLACEHOLDER_INFO_BASIC,
            buffer);

        if ((int)result == HRESULT_NOT_A_CLOUD_FILE || (int)result == HRESULT_MORE_DATA)
        {
            return null;
        }

        result.ThrowOnFailure();

        CF_PLACEHOLDER_BASIC_INFO info = Marshal.PtrToStructure<CF_PLACEHOLDER_BASIC_INFO>((IntPtr)buffer.Pointer);
        // If a V4 placeholder holds an identity of another size, the method throws with both sizes
        // and the file id, instead of reading bytes that do not match.
        if (typeof(T) == typeof(FileIdentityV4)
            && info.FileIdentityLength != Marshal.SizeOf<T>())
        {
            throw new InvalidPlaceholderMetadataException(Marshal.SizeOf<T>(), (int)info.FileIdentityLength, info.FileId);
        }

        // The identity is stored inline after the fixed header, so it is read at the marshalled
        // offset of the `FileIdentity` field rather than from a separate pointer.
        IntPtr offset = Marshal.OffsetOf<CF_PLACEHOLDER_BASIC_INFO>(nameof(CF_PLACEHOLDER_BASIC_INFO.FileIdentity));
        T fileIdentity = Marshal.PtrToStructure<T>((IntPtr)buffer.Pointer + offset);

        return new BasicPlaceholderInfo<T>
        {
            PinState = Mapper.ToFilePinState(info.PinState),
            InSyncState = Mapper.ToFileInSyncState(info.InSyncState),
            FileId = (FileId)info.FileId,
            SyncRootFileId = (FileId)info.SyncRootFileId,
            FileIdentity = fileIdentity,
        };
    }

    /// <summary>
    /// Follows the same steps as `GetBasicPlaceholderInfo`. The difference is that any identity
    /// length other than the size of `T` gives null instead of an exception, whatever `T` is.
    /// </summary>
    public unsafe BasicPlaceholderInfo<T>? TryGetBasicPlaceholderInfo(SafeHandle fileHandle)
    {
        using UnmanagedMemory buffer = new(CF_PLACEHOLDER_BASIC_INFO.SizeOf(ReadableIdentitySize));

        HRESULT result = PInvoke.CfGetPlaceholderInfo(
            fileHandle,
            CF_PLACEHOLDER_INFO_CLASS.CF_PLACEHOLDER_INFO_BASIC,
            buffer);

        if ((int)result == HRESULT_NOT_A_CLOUD_FILE || (int)result == HRESULT_MORE_DATA)
        {
            return null;
        }

        result.ThrowOnFailure();

        CF_PLACEHOLDER_BASIC_INFO info = Marshal.PtrToStructure<CF_PLACEHOLDER_BASIC_INFO>((IntPtr)buffer.Pointer);
        if (info.FileIdentityLength != Marshal.SizeOf<T>())
        {
            return null;
        }

        IntPtr offset = Marshal.OffsetOf<CF_PLACEHOLDER_BASIC_INFO>(nameof(CF_PLACEHOLDER_BASIC_INFO.FileIdentity));
        T fileIdentity = Marshal.PtrToStructure<T>((IntPtr)buffer.Pointer + offset);

        return new BasicPlaceholderInfo<T>
        {
            PinState = Mapper.ToFilePinState(info.PinState),
            InSyncState = Mapper.ToFileInSyncState(info.InSyncState),
            FileId = (FileId)info.FileId,
            SyncRootFileId = (FileId)info.SyncRootFileId,
            FileIdentity = fileIdentity,
        };
    }

    /// <summary>
    /// Unlike the basic readers, the more-data code is not reported as null here. It triggers a
    /// second read into a buffer sized for `MaxStorableIdentitySize`, so an oversized identity ends
    /// in the length-mismatch exception rather than a silent null.
    /// </summary>
    public unsafe StandardPlaceholderInfo<T>? GetStandardPlaceholderInfo(SafeHandle fileHandle)
    {
        using UnmanagedMemory buffer = new(CF_PLACEHOLDER_STANDARD_INFO.SizeOf(ReadableIdentitySize));

        HRESULT result = PInvoke.CfGetPlaceholderInfo(
            fileHandle,
            CF_PLACEHOLDER_INFO_CLASS.CF_PLACEHOLDER_INFO_STANDARD,
            buffer);

        // Only the not-a-placeholder code short-circuits; every other failure reaches
        // `ThrowOnFailure` below.
        if ((int)result == HRESULT_NOT_A_CLOUD_FILE)
        {
            return null;
        }

        using UnmanagedMemory? maxBuffer = (int)result == HRESULT_MORE_DATA
            ? new UnmanagedMemory(CF_PLACEHOLDER_STANDARD_INFO.SizeOf(MaxStorableIdentitySize))
            : null;

        // The retry overwrites `result`, so it is the second call's HRESULT that gets checked.
        if (maxBuffer != null)
        {
            result = PInvoke.CfGetPlaceholderInfo(
                fileHandle,
                CF_PLACEHOLDER_INFO_CLASS.CF_PLACEHOLDER_INFO_STANDARD,
                maxBuffer);
        }

        result.ThrowOnFailure();

        // Reads from the retry buffer whenever one was allocated, because the first buffer then
        // holds incomplete data.
        UnmanagedMemory mem = maxBuffer ?? buffer;
        CF_PLACEHOLDER_STANDARD_INFO info = Marshal.PtrToStructure<CF_PLACEHOLDER_STANDARD_INFO>((IntPtr)mem.Pointer);
        if (info.FileIdentityLength != Marshal.SizeOf<T>())
        {
            throw new InvalidPlaceholderMetadataException(Marshal.SizeOf<T>(), (int)info.FileIdentityLength, info.FileId);
        }

        IntPtr offset = Marshal.OffsetOf<CF_PLACEHOLDER_STANDARD_INFO>(nameof(CF_PLACEHOLDER_STANDARD_INFO.FileIdentity));
        T fileIdentity = Marshal.PtrToStructure<T>((IntPtr)mem.Pointer + offset);

        return new StandardPlaceholderInfo<T>
        {
            PinState = Mapper.ToFilePinState(info.PinState),
            InSyncState = Mapper.ToFileInSyncState(info.InSyncState),
            FileId = (FileId)info.FileId,
            SyncRootFileId = (FileId)info.SyncRootFileId,
            FileIdentity = fileIdentity,
            OnDiskDataSize = info.OnDiskDataSize,
            ValidatedDataSize = info.ValidatedDataSize,
            ModifiedDataSize = info.ModifiedDataSize,
            PropertiesSize = info.PropertiesSize,
        };
    }

    /// <summary>
    /// The buffer only has room for a `SyncRootIdentity`-sized identity, so a sync root that stores
    /// a larger one makes the call fail and throw.
    /// </summary>
    public unsafe StandardSyncRootInfo GetStandardSyncRootInfo(SafeHandle syncRootHandle)
    {
        using UnmanagedMemory buffer = new(CF_SYNC_ROOT_STANDARD_INFO.SizeOf(Marshal.SizeOf<SyncRootIdentity>()));

        PInvoke.CfGetSyncRootInfoByHandle(
            syncRootHandle,
            CF_SYNC_ROOT_INFO_CLASS.CF_SYNC_ROOT_INFO_STANDARD,
            buffer,
            buffer.Size).ThrowOnFailure();

        return ReadStandardSyncRootInfo(buffer);
    }

    /// <summary>
    /// Same read as the handle overload, but the sync root is found by path, which is checked
    /// against remote drives first.
    /// </summary>
    public unsafe StandardSyncRootInfo GetStandardSyncRootInfo(LocalPath syncRootPath)
    {
        using UnmanagedMemory buffer = new(CF_SYNC_ROOT_STANDARD_INFO.SizeOf(Marshal.SizeOf<SyncRootIdentity>()));

        PInvoke.CfGetSyncRootInfoByPath(
            ForCfApi(syncRootPath),
            CF_SYNC_ROOT_INFO_CLASS.CF_SYNC_ROOT_INFO_STANDARD,
            buffer,
            buffer.Size).ThrowOnFailure();

        return ReadStandardSyncRootInfo(buffer);
    }

    /// <summary>
    /// The sync root's identity is replaced through `CfUpdatePlaceholder` on the sync root handle.
    /// A null metadata pointer and no flags mean only the identity blob is supplied.
    /// </summary>
    public void UpdateSyncRoot(SafeHandle syncRootHandle, SyncRootIdentity identity)
    {
        using UnmanagedStruct<SyncRootIdentity> identityArray = new(identity);

        HRESULT result = PInvoke.CfUpdatePlaceholder(
            syncRootHandle,
            null,
            identityArray,
            default,
            CF_UPDATE_FLAGS.CF_UPDATE_FLAG_NONE);

        result.ThrowOnFailure();
    }

    /// <summary>
    /// Shared by both sync root readers. The header is copied out first, then the identity is read
    /// at the marshalled offset of `SyncRootIdentity` within the same buffer.
    /// </summary>
    private static unsafe StandardSyncRootInfo ReadStandardSyncRootInfo(UnmanagedMemory buffer)
    {
        CF_SYNC_ROOT_STANDARD_INFO info = Marshal.PtrToStructure<CF_SYNC_ROOT_STANDARD_INFO>((IntPtr)buffer.Pointer);

        IntPtr offset = Marshal.OffsetOf<CF_SYNC_ROOT_STANDARD_INFO>(nameof(CF_SYNC_ROOT_STANDARD_INFO.SyncRootIdentity));
        SyncRootIdentity syncRootIdentity = Marshal.PtrToStructure<SyncRootIdentity>((IntPtr)buffer.Pointer + offset);

        return new StandardSyncRootInfo
        {
            SyncRootFileId = (FileId)info.SyncRootFileId,
            ProviderStatus = (uint)info.ProviderStatus,
            ProviderName = info.ProviderName.ToString(),
            ProviderVersion = info.ProviderVersion.ToString(),
            SyncRootIdentity = syncRootIdentity,
            HardLinkPolicy = (uint)info.HardLinkPolicy,
            InSyncPolicy = (uint)info.InSyncPolicy,
            PopulationPolicy = new StandardSyncRootInfo.PopulationPolicyValue
            {
                Primary = (uint)info.PopulationPolicy.Primary,
                Modifier = (uint)info.PopulationPolicy.Modifier,
            },
        };
    }

    /// <summary>
    /// The managed pin state and flags are mapped to their native values before the call.
    /// </summary>
    public void SetPinState(SafeHandle fileHandle, FilePinState pinState, FilePinFlags pinFlags)
    {
        PInvoke.CfSetPinState(fileHandle, Mapper.ToCfFilePinState(pinState), Mapper.ToCfSetPinFlags(pinFlags))
            .ThrowOnFailure();
    }

    public void HydratePlaceholder(SafeHandle handle)
    {
        // Offset 0 and length -1 hydrate the whole file.
        PInvoke.CfHydratePlaceholder(handle, 0, -1, CF_HYDRATE_FLAGS.CF_HYDRATE_FLAG_NONE).ThrowOnFailure();
    }

    /// <summary>
    /// Reverting a file that is not a placeholder returns quietly, so repeated calls on the same
    /// file do not throw.
    /// </summary>
    public void RevertPlaceholder(SafeHandle handle)
    {
        HRESULT result = PInvoke.CfRevertPlaceholder(handle, CF_REVERT_FLAGS.CF_REVERT_FLAG_NONE);

        if (result.Value == HRESULT_NOT_A_CLOUD_FILE)
        {
            return;
        }

        result.ThrowOnFailure();
    }

    /// <summary>
    /// Each wrapper is added to `disposables`, which frees them all only after the native call has
    /// run and the per-entry results have been read.
    /// </summary>
    public FailedPlaceholderCreate[] CreatePlaceholders(FileTreeNode[] files, LocalPath dirWithinRoot)
    {
        using CompositeDisposable disposables = [];

        CF_PLACEHOLDER_CREATE_INFO[] createInfos = new CF_PLACEHOLDER_CREATE_INFO[files.Length];
        for (var i = 0; i < files.Length; i++)
        {
            var nativeCreateInfo = new CfPlaceholderCreateInfo(files[i]);
            disposables.Add(nativeCreateInfo);
            createInfos[i] = nativeCreateInfo.NativePlaceholderCreateInfo;
        }

        HRESULT overallResult = PInvoke.CfCreatePlaceholders(
            ForCfApi(dirWithinRoot),
            createInfos,
            CF_CREATE_FLAGS.CF_CREATE_FLAG_NONE);

        // When the overall call succeeds, no per-item results are inspected.
        if (!overallResult.Failed)
        {
            return [];
        }

        // Each entry's `Result` is filled in by the native call. `GetExceptionForHR` returns null
        // for a success code, so the `Where` below keeps only failed items, which `Zip` pairs with
        // their nodes by index.
        IEnumerable<Exception> exceptions = createInfos.Select(x => Marshal.GetExceptionForHR(x.Result.Value)!);
        return files.Zip(exceptions)
            .Where(x => x.Second is not null)
            .Select(x => new FailedPlaceholderCreate { Node = x.First, Result = x.Second })
            .ToArray();
    }

    public unsafe PlaceholderCreationResultV4[] CreatePlaceholdersV4(Node[] items, LocalPath dirWithinRoot)
    {
        int itemsCount = items.Length;
        // Each name needs its length plus one terminator. For example, names "a" and "bc" need 2 +
        // 3 = 5 chars.
        int totalNameChars = items.Sum(n => n.Name.Length + 1);

        ArrayPool<CF_PLACEHOLDER_CREATE_INFO> createInfoPool = ArrayPool<CF_PLACEHOLDER_CREATE_INFO>.Shared;
        ArrayPool<FileIdentityV4> identityPool = ArrayPool<FileIdentityV4>.Shared;
        ArrayPool<char> namePool = ArrayPool<char>.Shared;

        // Rented arrays can be longer than requested, so only the first `itemsCount` entries are
        // filled and that count is passed explicitly to the native call.
        CF_PLACEHOLDER_CREATE_INFO[] createInfos = createInfoPool.Rent(itemsCount);
        FileIdentityV4[] identities = identityPool.Rent(itemsCount);
        char[] names = namePool.Rent(totalNameChars);
        try
        {
            int nameBufferOffset = 0;
            // Pinning keeps the identity and name addresses stored in `createInfos` valid until
            // the native call inside this block has finished.
            fixed (FileIdentityV4* identityPtr = identities)
            fixed (CF_PLACEHOLDER_CREATE_INFO* createInfoPtr = createInfos)
            fixed (char* namePtr = names)
            {
                for (var i = 0; i < itemsCount; i++)
                {
                    identityPtr[i] = new FileIdentityV4
                    {
                        JournalId = items[i].Reference.JournalId,
                        NodeId = items[i].NodeId,
                        Sequence = items[i].Reference.Sequence,
                        MountedRootJournalId = items[i].MountedRoot?.JournalId ?? Guid.Empty,
                        MountedRootSequence = items[i].MountedRoot?.Sequence ?? 0,
                    };

                    ReadOnlySpan<char> itemName = items[i].Name;
                    // Every name is copied into one shared buffer, each followed by its own
                    // terminator.
                    itemName.CopyTo(names.AsSpan(nameBufferOffset, itemName.Length));
                    names[nameBufferOffset + itemName.Length] = '\0';
                    createInfos[i] = GetPlaceholderCreateInfoV4(items[i], identityPtr + i, namePtr + nameBufferOffset);
                    // For "a" then "bc": "a" sits at 0 with its terminator at 1, "bc" at 2–3 with
                    // its terminator at 4, and the next offset becomes 5.
                    nameBufferOffset += itemName.Length + 1;
                }

                // The converted path is held in a local and pinned, so its pointer stays valid for
                // the native call.
                string dirWithinRootWin32 = ForCfApi(dirWithinRoot);
                fixed (char* dirWithinRootWin32Ptr = dirWithinRootWin32)
                {
                    var dirPath = new PCWSTR(dirWithinRootWin32Ptr);
                    uint entriesProcessed;
                    HRESULT overallResult = PInvoke.CfCreatePlaceholders(
                        dirPath,
                        createInfoPtr,
                        (uint)itemsCount,
                        CF_CREATE_FLAGS.CF_CREATE_FLAG_NONE,
                        &entriesProcessed);
                    // The method throws only when no entry was processed at all. A partial failure
                    // falls through so that each item's own result is reported.
                    if (overallResult.Failed && entriesProcessed == 0)
                    {
                        Marshal.ThrowExceptionForHR((int)overallResult);
                        return [];
                    }
                }
            }

            // Unlike `CreatePlaceholders`, this returns one result per item, successes included; a
            // success carries a null `Exception` and its creation USN.
            var creationResults = new PlaceholderCreationResultV4[itemsCount];
            for (var i = 0; i < itemsCount; i++)
            {
                Exception exception = Marshal.GetExceptionForHR(createInfos[i].Result.Value)!;
                creationResults[i] = new PlaceholderCreationResultV4
                {
                    Node = items[i],
                    Exception = exception,
                    Usn = (Usn)createInfos[i].CreateUsn,
                };
            }

            return creationResults;
        }
        finally
        {
            // The arrays go back to the pools even when an exception is thrown, and are returned
            // without being cleared.
            createInfoPool.Return(createInfos);
            identityPool.Return(identities);
            namePool.Return(names);
        }
    }

    private unsafe CF_PLACEHOLDER_CREATE_INFO GetPlaceholderCreateInfoV4(
        Node node,
        FileIdentityV4* fileIdentity,
        char* name)
    {
        // Only two attribute values are produced, directory or normal, and the creation flags
        // below are chosen from that.
        var attributes = (FileAttributes)(node.NodeType == NodeType.Directory ? 0x00000010 /* DIRECTORY */ : 0x00000080 /* NORMAL */);

        long modTime;
        try
        {
            // `ToFileTime` throws for dates before the Windows file-time epoch. Such dates, and
            // any other failure, fall back to the current UTC time.
            modTime = node.ModTime.ToFileTime();
        }
        catch
        {
            DateTimeOffset utcNow = DateTimeOffset.UtcNow;
            modTime = utcNow.ToFileTime();
        }

        // The identity and name are stored as raw pointers into the pinned caller buffers, so this
        // struct is only valid while those stay pinned. The same mod time is used for all four
        // timestamps.
        return new CF_PLACEHOLDER_CREATE_INFO
        {
            FileIdentity = fileIdentity,
            FileIdentityLength = (uint)Marshal.SizeOf<FileIdentityV4>(),

            RelativeFileName = new PCWSTR(name),

            FsMetadata = new CF_FS_METADATA
            {
                FileSize = node.Size,
                BasicInfo = new Windows.Win32.Storage.FileSystem.FILE_BASIC_INFO
                {
                    FileAttributes = (uint)attributes,
                    CreationTime = modTime,
                    LastWriteTime = modTime,
                    LastAccessTime = modTime,
                    ChangeTime = modTime,
                },
            },
            Flags = attributes == FileAttributes.Directory
                ? CF_PLACEHOLDER_CREATE_FLAGS.CF_PLACEHOLDER_CREATE_FLAG_MARK_IN_SYNC | CF_PLACEHOLDER_CREATE_FLAGS.CF_PLACEHOLDER_CREATE_FLAG_DISABLE_ON_DEMAND_POPULATION
                : CF_PLACEHOLDER_CREATE_FLAGS.CF_PLACEHOLDER_CREATE_FLAG_MARK_IN_SYNC,
        };
    }

    public bool HasCloudTag(SafeHandle handle)
    {
        // For an oplock handle, a reference to its underlying handle is taken and held only while
        // the attribute check runs.
        if (handle is CfOplockHandle cfOplockHandle)
        {
            using CfOplockHandleReference oplockRef = cfOplockHandle.GetOplockReference();
            return Shared.FileAttributeHelpers.HasCloudTag((SafeFileHandle)(SafeHandle)oplockRef);
        }

        // Any other handle is cast directly, so it must be a `SafeFileHandle`.
        return Shared.FileAttributeHelpers.HasCloudTag((SafeFileHandle)handle);
    }

    public void SetInSyncState(SafeHandle fileHandle, bool isInSync)
    {
        CF_IN_SYNC_STATE state = isInSync ? CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_IN_SYNC : CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_NOT_IN_SYNC;
        // No flags and no USN output are passed with the state change.
        PInvoke.CfSetInSyncState(fileHandle, state, 0).ThrowOnFailure();
    }

    private static string ForCfApi(LocalPath path)
    {
        // Throws for a remote drive before the path is converted to its Win32 form.
        FileSystemHelper.ThrowIfRemoteDrive(path);

        return path.ForWin32();
    }
}
