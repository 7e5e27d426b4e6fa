/*
 * Wraps Windows Cloud Filter calls for placeholders whose identity blob is a caller-chosen struct
 * T. T is copied into unmanaged memory before each native call and read back out of
 * variable-length info buffers afterwards. Native failures throw through ThrowOnFailure, except
 * where the not-a-cloud-file result becomes a null return or an early exit. UpdatePlaceholder may
 * go on to SetPinState and then DehydratePlaceholder, and only after the update itself has
 * succeeded. A CfOplockHandle is resolved to the reference handle it hands out before any path or
 * attribute lookup.
 */
using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using EvriLix.CloudFilter.Models;
using EvriLix.CloudFilter.Wrappers.MemoryWrappers;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Utility.Logging;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.Shared.Services.IO;
using EvriLix.Shared;
using EvriLix.Shared.Utility.Handles;
using R3;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Storage.CloudFilters;
using Windows.Win32.Storage.FileSystem;
using Windows.Win32.UI.Shell;
using static EvriLix.CloudFilter.Utilities.Mapper;

namespace EvriLix.CloudFilter.Services;

/// <summary>
/// Contains a different set of API calls to the Windows Cloud Filter API.
/// </summary>
[ExcludeFromCodeCoverage]
internal class CloudFilterApi<T> : ICloudFilterApiBase<T> where T : struct
{
  /// <summary>
  /// Used only by UpdatePlaceholder, to turn a handle into the path that the shell change
  /// notification needs.
  /// </summary>
  private readonly IFileOperationWrapper _fileOperationWrapper;

  /// <summary>
  /// HRESULT the methods compare against to detect a handle on a file that is not a placeholder. On
  /// it, the info readers return null and RevertPlaceholder returns without error.
  /// </summary>
  private const int HRESULT_NOT_A_CLOUD_FILE = -2147024520;

  public CloudFilterApi(IFileOperationWrapper fileOperationWrapper)
  {
    _fileOperationWrapper = fileOperationWrapper;
  }

  /// <inheritdoc/>
  public void UpdatePlaceholder(SafeHandle fileHandle, PlaceholderUpdateData<T> placeholderUpdateData)
  {
    using UnmanagedStruct<T> identityBlob = new(placeholderUpdateData.FileIdentity);

    // A null FileMetadata sends no metadata, so only the identity and flags are updated. The
    // default argument passes no dehydrate ranges.
    var hr = PInvoke.CfUpdatePlaceholder(
      fileHandle,
      placeholderUpdateData.FileMetadata is null ? null : placeholderUpdateData.FileMetadata.ToCfFsMetadata(),
      identityBlob,
      default,
      placeholderUpdateData.UpdateFlags.ToCfUpdateFlags()
    );

    // Throws before any pin change, dehydration or notification, so a failed update changes
    // nothing else.
    hr.ThrowOnFailure();

    // The pin is reset to unspecified before dehydrating, because Windows rejects dehydration of a
    // file that is still pinned.
    if (placeholderUpdateData.PerformDehydration)
    {
      SetPinState(fileHandle, FilePinState.Unspecified, FilePinFlags.SetPinFlag);
      DehydratePlaceholder(fileHandle);
    }

    string filePath;
    // An oplock handle is not queried directly: the path is read from its reference, which is
    // disposed right after the lookup.
    if (fileHandle is CfOplockHandle oplockHandle)
    {
      using var reference = oplockHandle.GetOplockReference();
      filePath = _fileOperationWrapper.GetFilePathByHandle(reference);
    }
    else
    {
      filePath = _fileOperationWrapper.GetFilePathByHandle(fileHandle);
    }

    // Tells the shell the item changed, so views pick up the new metadata and state. No second
    // path is given.
    ShellChangeNotify.NotifyChange(SHCNE_ID.SHCNE_UPDATEITEM, filePath, null);
  }

  /// <inheritdoc/>
  public void DehydratePlaceholder(SafeHandle fileHandle)
  {
    // Offset 0 with length -1 covers the whole file. The background flag asks Windows to dehydrate
    // without waiting on the data.
    PInvoke.CfDehydratePlaceholder(
      fileHandle,
      0,
      -1,
      CF_DEHYDRATE_FLAGS.CF_DEHYDRATE_FLAG_BACKGROUND
    ).ThrowOnFailure();
  }

  /// <inheritdoc/>
  public void ConvertToPlaceholder(SafeHandle fileHandle, T fileIdentity, bool markInSync)
  {
    using UnmanagedStruct<T> identityBlob = new(fileIdentity);

    // With markInSync false the none flag is used, and the converted placeholder keeps whatever
    // in-sync state Windows gives it.
    PInvoke.CfConvertToPlaceholder(
      fileHandle,
      identityBlob,
      markInSync ? CF_CONVERT_FLAGS.CF_CONVERT_FLAG_MARK_IN_SYNC : CF_CONVERT_FLAGS.CF_CONVERT_FLAG_NONE
    ).ThrowOnFailure();
  }

  /// <inheritdoc/>
  public unsafe BasicPlaceholderInfo<T>? GetBasicPlaceholderInfo(SafeHandle fileHandle)
  {
    // The buffer is the fixed basic-info header plus room for one T as the trailing identity. For
    // a 24-byte T, SizeOf(24) yields the header size plus 24.
    var size = CF_PLACEHOLDER_BASIC_INFO.SizeOf(Marshal.SizeOf<T>());
    using var info = new UnmanagedMemory(size);
    var hr = PInvoke.CfGetPlaceholderInfo(
      fileHandle,
      CF_PLACEHOLDER_INFO_CLASS.CF_PLACEHOLDER_INFO_BASIC,
      info
    );

    // A file that is not a placeholder is a normal case here, so it returns null rather than
    // throwing.
    if (hr == HRESULT_NOT_A_CLOUD_FILE)
    {
      return null;
    }

    hr.ThrowOnFailure();

    // Copies only the fixed header. The identity follows as variable-length data, so it is read
    // separately at the FileIdentity field offset.
    var infoUnsafe = Marshal.PtrToStructure<CF_PLACEHOLDER_BASIC_INFO>((nint)info.Pointer);

    var fileIdentityOffset = Marshal.OffsetOf<CF_PLACEHOLDER_BASIC_INFO>(nameof(CF_PLACEHOLDER_BASIC_INFO.FileIdentity));
    // Reads sizeof(T) bytes as T without comparing them to FileIdentityLength.
    var fileIdentity = Marshal.PtrToStructure<T>((nint)info.Pointer + fileIdentityOffset);

    return new BasicPlaceholderInfo<T>
    {
      PinState = infoUnsafe.PinState.ToFilePinState(),
      InSyncState = infoUnsafe.InSyncState.ToFileInSyncState(),
      FileId = infoUnsafe.FileId,
      SyncRootFileId = infoUnsafe.SyncRootFileId,
      FileIdentity = fileIdentity
    };
  }

  /// <inheritdoc/>
  public unsafe BasicPlaceholderInfo<T>? TryGetBasicPlaceholderInfo(SafeHandle fileHandle)
  {
    // Sized for the larger of T and FileIdentityV4, so a placeholder carrying a V4 identity still
    // fits. For example, with a 16-byte T and a larger V4, the V4 size is used.
    var size = CF_PLACEHOLDER_BASIC_INFO.SizeOf(
      Math.Max(
        Marshal.SizeOf<T>(),
        Marshal.SizeOf<FileIdentityV4>()
      )
    );

    using var info = new UnmanagedMemory(size);
    var hr = PInvoke.CfGetPlaceholderInfo(
      fileHandle,
      CF_PLACEHOLDER_INFO_CLASS.CF_PLACEHOLDER_INFO_BASIC,
      info
    );

    if (hr == HRESULT_NOT_A_CLOUD_FILE)
    {
      return null;
    }

    hr.ThrowOnFailure();

    var infoUnsafe = Marshal.PtrToStructure<CF_PLACEHOLDER_BASIC_INFO>((nint)info.Pointer);

    // An identity of a different length means the placeholder holds another layout. It returns
    // null instead of reinterpreting those bytes as T.
    if (infoUnsafe.FileIdentityLength != Marshal.SizeOf<T>())
    {
      return null;
    }

    var fileIdentityOffset = Marshal.OffsetOf<CF_PLACEHOLDER_BASIC_INFO>(nameof(CF_PLACEHOLDER_BASIC_INFO.FileIdentity));
    var fileIdentity = Marshal.PtrToStructure<T>((nint)info.Pointer + fileIdentityOffset);

    return new BasicPlaceholderInfo<T>
    {
      PinState = infoUnsafe.PinState.ToFilePinState(),
      InSyncState = infoUnsafe.InSyncState.ToFileInSyncState(),
      FileId = infoUnsafe.FileId,
      SyncRootFileId = infoUnsafe.SyncRootFileId,
      FileIdentity = fileIdentity
    };
  }

  /// <inheritdoc/>
  public unsafe StandardPlaceholderInfo<T>? GetStandardPlaceholderInfo(SafeHandle fileHandle)
  {
    // Same sizing as TryGetBasicPlaceholderInfo, so a V4-sized identity fits even when T is
    // smaller.
    var size = CF_PLACEHOLDER_STANDARD_INFO.SizeOf(
      Math.Max(
        Marshal.SizeOf<T>(),
        Marshal.SizeOf<FileIdentityV4>()
      )
    );

    using var info = new UnmanagedMemory(size);

    var hr = PInvoke.CfGetPlaceholderInfo(
      fileHandle,
      CF_PLACEHOLDER_INFO_CLASS.CF_PLACEHOLDER_INFO_STANDARD,
      info
    );

    if (hr == HRESULT_NOT_A_CLOUD_FILE)
    {
      return null;
    }

    hr.ThrowOnFailure();

    var infoUnsafe = Marshal.PtrToStructure<CF_PLACEHOLDER_STANDARD_INFO>((nint)info.Pointer);

    // Unlike the Try variant, a length mismatch throws, reporting the expected length, the actual
    // length and the file id.
    if (infoUnsafe.FileIdentityLength != Marshal.SizeOf<T>())
    {
      throw new InvalidPlaceholderMetadataException(Marshal.SizeOf<T>(), (int)infoUnsafe.FileIdentityLength, infoUnsafe.FileId);
    }

    var fileIdentityOffset = Marshal.OffsetOf<CF_PLACEHOLDER_STANDARD_INFO>(nameof(CF_PLACEHOLDER_STANDARD_INFO.FileIdentity));
    var fileIdentity = Marshal.PtrToStructure<T>((nint)info.Pointer + fileIdentityOffset);

    return new StandardPlaceholderInfo<T>
    {
      PinState = infoUnsafe.PinState.ToFilePinState(),
      InSyncState = infoUnsafe.InSyncState.ToFileInSyncState(),
      FileId = infoUnsafe.FileId,
      SyncRootFileId = infoUnsafe.SyncRootFileId,
      OnDiskDataSize = infoUnsafe.OnDiskDataSize,
      ValidatedDataSize = infoUnsafe.ValidatedDataSize,
      ModifiedDataSize = infoUnsafe.ModifiedDataSize,
      PropertiesSize = infoUnsafe.PropertiesSize,
      FileIdentity = fileIdentity
    };
  }

  /// <inheritdoc/>
  public unsafe StandardSyncRootInfo GetStandardSyncRootInfo(SafeHandle syncRootHandle)
  {
    // The buffer is the standard sync-root header plus exactly one SyncRootIdentity.
    var size = CF_SYNC_ROOT_STANDARD_INFO.SizeOf(
      Marshal.SizeOf<SyncRootIdentity>()
    );

    using var buffer = new UnmanagedMemory(size);
    PInvoke.CfGetSyncRootInfoByHandle(
      syncRootHandle,
      CF_SYNC_ROOT_INFO_CLASS.CF_SYNC_ROOT_INFO_STANDARD,
      buffer,
      (uint)buffer.Size
    ).ThrowOnFailure();

    // Shares its parsing with the path overload, since both fill the same buffer layout.
    return ReadStandardSyncRootInfo(buffer);
  }

  /// <inheritdoc/>
  public unsafe StandardSyncRootInfo GetStandardSyncRootInfo(string syncRootPath)
  {
    var size = CF_SYNC_ROOT_STANDARD_INFO.SizeOf(Marshal.SizeOf<SyncRootIdentity>());

    using var buffer = new UnmanagedMemory(size);
    // Same as the handle overload, but Windows locates the sync root from its path.
    PInvoke.CfGetSyncRootInfoByPath(
      syncRootPath,
      CF_SYNC_ROOT_INFO_CLASS.CF_SYNC_ROOT_INFO_STANDARD,
      buffer,
      (uint)buffer.Size
    ).ThrowOnFailure();

    return ReadStandardSyncRootInfo(buffer);
  }

  /// <inheritdoc/>
  public void UpdateSyncRoot(SafeHandle syncRootHandle, SyncRootIdentity identity)
  {
    using UnmanagedStruct<SyncRootIdentity> identityBlob = new(identity);

    // The sync-root directory's identity is replaced through CfUpdatePlaceholder, with no
    // metadata, no ranges and no flags.
    var hr = PInvoke.CfUpdatePlaceholder(
      syncRootHandle,
      null,
      identityBlob,
      default,
      CF_UPDATE_FLAGS.CF_UPDATE_FLAG_NONE
    );

    hr.ThrowOnFailure();
  }

  /// <summary>
  /// Reads a given <paramref name="buffer"/> into a static structure portion and marshals the struct.
  /// </summary>
  private static unsafe StandardSyncRootInfo ReadStandardSyncRootInfo(UnmanagedMemory buffer)
  {
    // Reads the fixed header first, then the SyncRootIdentity at its field offset. Policies and
    // status are cast to uint so callers need no Win32 enums.
    var output = Marshal.PtrToStructure<CF_SYNC_ROOT_STANDARD_INFO>((nint)buffer.Pointer);
    var identityOffset = Marshal.OffsetOf<CF_SYNC_ROOT_STANDARD_INFO>(nameof(CF_SYNC_ROOT_STANDARD_INFO.SyncRootIdentity));
    var identity = Marshal.PtrToStructure<SyncRootIdentity>((nint)buffer.Pointer + identityOffset);

    return new StandardSyncRootInfo
    {
      SyncRootFileId = output.SyncRootFileId,
      ProviderStatus = (uint)output.ProviderStatus,
      ProviderName = output.ProviderName.ToString(),
      ProviderVersion = output.ProviderVersion.ToString(),
      SyncRootIdentity = identity,
      HardLinkPolicy = (uint)output.HardLinkPolicy,
      InSyncPolicy = (uint)output.InSyncPolicy,
      PopulationPolicy = new StandardSyncRootInfo.PopulationPolicyValue
      {
        Primary = (uint)output.PopulationPolicy.Primary,
        Modifier = (uint)output.PopulationPolicy.Modifier
      }
    };
  }

  /// <inheritdoc/>
    public void SetPinState(SafeHandle fileHandle, FilePinState pinState, FilePinFlags pinFlags)
  {
    // Maps the shared enums to their Cloud Filter equivalents before calling the native API.
    PInvoke.CfSetPinState(
      fileHandle,
      pinState.ToCfFilePinState(),
      pinFlags.ToCfSetPinFlags()
    ).ThrowOnFailure();
  }

  /// <inheritdoc/>
  public void HydratePlaceholder(SafeHandle handle)
  {
    // Offset 0 with length -1 requests hydration of the whole file.
    PInvoke.CfHydratePlaceholder(handle, 0, -1, CF_HYDRATE_FLAGS.CF_HYDRATE_FLAG_NONE).ThrowOnFailure();
  }

  /// <inheritdoc/>
    public void RevertPlaceholder(SafeHandle handle)
  {
    // Reverting a file that is already not a placeholder is treated as done, so it returns
    // quietly.
    var result = PInvoke.CfRevertPlaceholder(
      handle,
      CF_REVERT_FLAGS.CF_REVERT_FLAG_NONE
    );

    if (result.Value == HRESULT_NOT_A_CLOUD_FILE)
    {
      return;
    }

    result.ThrowOnFailure();
  }

  /// <inheritdoc/>
  public FailedPlaceholderCreate[] CreatePlaceholders(FileTreeNode[] files, string dirWithinRoot)
  {
    // The CompositeDisposable owns each CfPlaceholderCreateInfo, keeping its native memory alive
    // through CfCreatePlaceholders and freeing it when the method exits, including on throw.
    using var collection = new CompositeDisposable();

    var createInfos = new CF_PLACEHOLDER_CREATE_INFO[files.Length];
    for (var i = 0; i < files.Length; i++)

    {
      CfPlaceholderCreateInfo createInfo = new(files[i]);
      collection.Add(createInfo);

      // The native struct copied here still points into memory owned by createInfo, so that object
      // must stay undisposed until the native call returns.
      createInfos[i] = createInfo.NativePlaceholderCreateInfo;
    }

    var hr = PInvoke.CfCreatePlaceholders(
      dirWithinRoot,
      createInfos,
      CF_CREATE_FLAGS.CF_CREATE_FLAG_NONE
    );

    // On overall success nothing is reported. Per-entry results are inspected only when the call
    // failed.
    if (hr.Failed is false)
    {
      return [];
    }

    // If failed to create 1 placeholder, then assume the rest failed too, but CfCreatePlaceholders
    // did not return an error for them 0 but the error message in the structure is set
    var exceptions = createInfos.Select(x => Marshal.GetExceptionForHR(x.Result));

    // Notifies the shell that the target directory changed, since some entries may still have been
    // created.
    ShellChangeNotify.NotifyChange(SHCNE_ID.SHCNE_UPDATEDIR, dirWithinRoot, null);

    // Pairs each file with its entry by index. GetExceptionForHR yields null for success codes,
    // and those pairs are dropped, leaving only the failures.
    return files.Zip(exceptions)
      .Where(x => x.Second is not null).Select(x => new FailedPlaceholderCreate
      {
        Node = x.First,
        Result = x.Second
      })
      .ToArray();
  }

  /// <inheritdoc/>
  public unsafe PlaceholderCreationResultV4[] CreatePlaceholdersV4(Node[] items, string dirWithinRoot)
  {
    var placeholdersCount = items.Length;
    // Names are UTF-16. One \0 after each name.
    var namesTotalLength = items.Sum(n => n.Name.Length + 1);

    // Rented arrays can be longer than requested, so only the first placeholdersCount entries are
    // filled and that count is passed explicitly. The names "a" and "bc" need 2 + 3 = 5 chars.
    CF_PLACEHOLDER_CREATE_INFO[] placeholderCreateInfos = ArrayPool<CF_PLACEHOLDER_CREATE_INFO>.Shared.Rent(placeholdersCount);
    FileIdentityV4[] fileIdentities = ArrayPool<FileIdentityV4>.Shared.Rent(placeholdersCount);
    char[] names = ArrayPool<char>.Shared.Rent(namesTotalLength);

    try
    {
      uint entriesProcessed;
      // All three arrays stay pinned until the native call returns, because each create info
      // stores raw pointers into them.
      fixed (FileIdentityV4* fileIdentitiesPtr = fileIdentities)
      fixed (CF_PLACEHOLDER_CREATE_INFO* createInfosPtr = placeholderCreateInfos)
      fixed (char* namesPtr = names)
      {
        // stringOffset packs the names end to end. For "a" and "bc", "a" sits at 0 with \0 at 1,
        // and "bc" at 2 with \0 at 4.
        var stringOffset = 0;
        for (var idx = 0; idx < placeholdersCount; idx++)
        {
          // A node with no MountedRoot gets Guid.Empty and sequence 0 in its identity.
          fileIdentitiesPtr[idx] = new FileIdentityV4
          {
            JournalId = items[idx].Reference.JournalId,
            NodeId = items[idx].NodeId,
            Sequence = items[idx].Reference.Sequence,
            MountedRootJournalId = items[idx].MountedRoot?.JournalId ?? Guid.Empty,
            MountedRootSequence = items[idx].MountedRoot?.Sequence ?? 0
          };

          var nameSpan = items[idx].Name.AsSpan();
          nameSpan.CopyTo(names.AsSpan(stringOffset, nameSpan.Length));
          names[stringOffset + nameSpan.Length] = '\0';

          // Each create info points at this item's identity slot and at the start of its name
          // within the pinned buffers.
          createInfosPtr[idx] = GetPlaceholderCreateInfoV4(items[idx], fileIdentitiesPtr + idx, namesPtr + stringOffset);

          stringOffset += nameSpan.Length + 1;
        }

        fixed (char* dirWithinRootPtr = dirWithinRoot)
        {
          var hr = PInvoke.CfCreatePlaceholders(
            dirWithinRootPtr,
            createInfosPtr,
            (uint)placeholdersCount,
            CF_CREATE_FLAGS.CF_CREATE_FLAG_NONE,
            &entriesProcessed
          );

          // Throws only when no entry was processed. On partial failure it goes on and reports
          // each entry's own result.
          if (hr.Failed && entriesProcessed == 0)
          {
            Marshal.ThrowExceptionForHR(hr);
            return [];
          }
        }
      }

      ShellChangeNotify.NotifyChange(SHCNE_ID.SHCNE_UPDATEDIR, dirWithinRoot, null);

      // Sized to the real item count, not to the length of the rented arrays.
      var result = new PlaceholderCreationResultV4[placeholdersCount];

      for (var i = 0; i < placeholdersCount; i++)
      {
        // A successful entry gives a null Exception. CreateUsn is reported for every entry
        // regardless.
        var ex = Marshal.GetExceptionForHR(placeholderCreateInfos[i].Result);

        result[i] = new PlaceholderCreationResultV4
        {
          Node = items[i],
          Exception = ex,
          Usn = (Usn)placeholderCreateInfos[i].CreateUsn
        };
      }

      return result;
    }
    finally
    {
      // Returned in finally so the pooled arrays go back even when the native call throws. They
      // are returned without clearing.
      ArrayPool<CF_PLACEHOLDER_CREATE_INFO>.Shared.Return(placeholderCreateInfos);

      ArrayPool<FileIdentityV4>.Shared.Return(fileIdentities);

      ArrayPool<char>.Shared.Return(names);
    }
  }

  /// <summary>
  /// Provides allocation-free interop structure in V4 format.
  /// </summary>
  /// <param name="node">A platform-agnostic node structure.</param>
  /// <param name="fileIdentity">A file identity pointer (within unmanaged memory).</param>
  /// <param name="name">A filename pointer (within unmanaged memory).</param>
  /// <returns>A raw WinAPI call interop structure.</returns>
  private unsafe CF_PLACEHOLDER_CREATE_INFO GetPlaceholderCreateInfoV4(Node node, FileIdentityV4* fileIdentity, char* name)
  {
    // Every non-directory node type is created with Normal attributes.
    FileAttributes attributes = node.NodeType == NodeType.Directory ? FileAttributes.Directory : FileAttributes.Normal;

    // Timestamps.
    long ft;
    // ToFileTime throws for dates it cannot express, such as ones before 1601. In that case the
    // current UTC time is used. All four timestamps share the one value.
    try
    {
      var modTimeSafe = node.ModTime;
      ft = modTimeSafe.ToFileTime();
    }
    catch
    {
      var now = DateTimeOffset.UtcNow;
      ft = now.ToFileTime();
    }

    // The identity length is always the FileIdentityV4 size. Directories also disable on-demand
    // population, and every entry is marked in sync.
    return new CF_PLACEHOLDER_CREATE_INFO
    {
      FileIdentity = fileIdentity,
      FileIdentityLength = (uint)Marshal.SizeOf<FileIdentityV4>(),

      RelativeFileName = name,

      FsMetadata = new CF_FS_METADATA
      {
        FileSize = node.Size,
        BasicInfo = new FILE_BASIC_INFO
        {
          FileAttributes = (uint)attributes,
          CreationTime = ft,
          LastWriteTime = ft,
          LastAccessTime = ft,
          ChangeTime = ft
        }
      },

      Flags = attributes == FileAttributes.Directory
        ? (CF_PLACEHOLDER_CREATE_FLAGS.CF_PLACEHOLDER_CREATE_FLAG_DISABLE_ON_DEMAND_POPULATION |
           CF_PLACEHOLDER_CREATE_FLAGS.CF_PLACEHOLDER_CREATE_FLAG_MARK_IN_SYNC)
        : CF_PLACEHOLDER_CREATE_FLAGS.CF_PLACEHOLDER_CREATE_FLAG_MARK_IN_SYNC
    };
  }

  /// <inheritdoc />
  public bool HasCloudTag(SafeHandle handle)
  {
    // This check must be done on the oplock-protected path.
    if (handle is CfOplockHandle oplockHandle)
    {
      // The attribute check runs against the oplock's reference handle, which is disposed once the
      // check returns.
      using var reference = oplockHandle.GetOplockReference();

      return FileAttributeHelpers.HasCloudTag((SafeFileHandle)(object)reference);
    }

    // Any other handle is cast straight to SafeFileHandle, so a different SafeHandle type throws
    // InvalidCastException.
    return FileAttributeHelpers.HasCloudTag((SafeFileHandle)handle);
  }

  /// <inheritdoc />
  public void SetInSyncState(SafeHandle fileHandle, bool isInSync)
  {
    // Maps the bool onto the two Cloud Filter in-sync states and applies it with no extra flags.
    CF_IN_SYNC_STATE state = isInSync ? CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_IN_SYNC : CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_NOT_IN_SYNC;
    PInvoke.CfSetInSyncState(fileHandle, state, CF_SET_IN_SYNC_FLAGS.CF_SET_IN_SYNC_FLAG_NONE).ThrowOnFailure();
  }
}
