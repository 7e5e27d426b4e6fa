// Stand-in for the CsWin32-generated Windows.Win32 surface (Microsoft.Windows.CsWin32, not served): the cloud filter
// functions of cldapi.dll that the code calls, as plain DllImport declarations with the generator's friendly overloads
// (SafeHandle, string, spans), and CF_UPDATE_FLAGS.
using System;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;
using Windows.Win32.Storage.CloudFilters;

namespace Windows.Win32.Storage.CloudFilters
{
    [Flags]
    public enum CF_UPDATE_FLAGS : int
    {
        CF_UPDATE_FLAG_NONE = 0x00000000,
        CF_UPDATE_FLAG_VERIFY_IN_SYNC = 0x00000001,
        CF_UPDATE_FLAG_MARK_IN_SYNC = 0x00000002,
        CF_UPDATE_FLAG_DEHYDRATE = 0x00000004,
        CF_UPDATE_FLAG_ENABLE_ON_DEMAND_POPULATION = 0x00000008,
        CF_UPDATE_FLAG_DISABLE_ON_DEMAND_POPULATION = 0x00000010,
        CF_UPDATE_FLAG_REMOVE_FILE_IDENTITY = 0x00000020,
        CF_UPDATE_FLAG_CLEAR_IN_SYNC = 0x00000040,
        CF_UPDATE_FLAG_REMOVE_PROPERTY = 0x00000080,
        CF_UPDATE_FLAG_PASSTHROUGH_FS_METADATA = 0x00000100,
        CF_UPDATE_FLAG_ALWAYS_FULL = 0x00000200,
        CF_UPDATE_FLAG_ALLOW_PARTIAL = 0x00000400,
    }
}

namespace Windows.Win32
{
    public static partial class PInvoke
    {
        [DllImport("cldapi.dll", ExactSpelling = true)]
        public static extern unsafe HRESULT CfUpdatePlaceholder(HANDLE FileHandle, [Optional] CF_FS_METADATA* FsMetadata, [Optional] void* FileIdentity, uint FileIdentityLength, [Optional] CF_FILE_RANGE* DehydrateRangeArray, uint DehydrateRangeCount, CF_UPDATE_FLAGS UpdateFlags, [Optional] long* UpdateUsn, [Optional] global::System.Threading.NativeOverlapped* Overlapped);

        public static unsafe HRESULT CfUpdatePlaceholder(SafeHandle FileHandle, CF_FS_METADATA? FsMetadata, ReadOnlySpan<byte> FileIdentity, ReadOnlySpan<CF_FILE_RANGE> DehydrateRangeArray, CF_UPDATE_FLAGS UpdateFlags)
        {
            bool added = false;
            try
            {
                FileHandle.DangerousAddRef(ref added);
                CF_FS_METADATA metadata = FsMetadata.GetValueOrDefault();
                fixed (byte* identity = FileIdentity)
                fixed (CF_FILE_RANGE* ranges = DehydrateRangeArray)
                {
                    return CfUpdatePlaceholder((HANDLE)FileHandle.DangerousGetHandle(), FsMetadata.HasValue ? &metadata : null, FileIdentity.IsEmpty ? null : identity, (uint)FileIdentity.Length, DehydrateRangeArray.IsEmpty ? null : ranges, (uint)DehydrateRangeArray.Length, UpdateFlags, null, null);
                }
            }
            finally
            {
                if (added) FileHandle.DangerousRelease();
            }
        }

        [DllImport("cldapi.dll", ExactSpelling = true)]
        public static extern unsafe HRESULT CfConvertToPlaceholder(HANDLE FileHandle, [Optional] void* FileIdentity, uint FileIdentityLength, CF_CONVERT_FLAGS ConvertFlags, [Optional] long* ConvertUsn, [Optional] global::System.Threading.NativeOverlapped* Overlapped);

        public static unsafe HRESULT CfConvertToPlaceholder(SafeHandle FileHandle, ReadOnlySpan<byte> FileIdentity, CF_CONVERT_FLAGS ConvertFlags)
        {
            bool added = false;
            try
            {
                FileHandle.DangerousAddRef(ref added);
                fixed (byte* identity = FileIdentity)
                {
                    return CfConvertToPlaceholder((HANDLE)FileHandle.DangerousGetHandle(), FileIdentity.IsEmpty ? null : identity, (uint)FileIdentity.Length, ConvertFlags, null, null);
                }
            }
            finally
            {
                if (added) FileHandle.DangerousRelease();
            }
        }

        [DllImport("cldapi.dll", ExactSpelling = true)]
        public static extern unsafe HRESULT CfGetPlaceholderInfo(HANDLE FileHandle, CF_PLACEHOLDER_INFO_CLASS InfoClass, void* InfoBuffer, uint InfoBufferLength, [Optional] uint* ReturnedLength);

        public static unsafe HRESULT CfGetPlaceholderInfo(SafeHandle FileHandle, CF_PLACEHOLDER_INFO_CLASS InfoClass, Span<byte> InfoBuffer)
        {
            bool added = false;
            try
            {
                FileHandle.DangerousAddRef(ref added);
                fixed (byte* buffer = InfoBuffer)
                {
                    return CfGetPlaceholderInfo((HANDLE)FileHandle.DangerousGetHandle(), InfoClass, buffer, (uint)InfoBuffer.Length, null);
                }
            }
            finally
            {
                if (added) FileHandle.DangerousRelease();
            }
        }

        [DllImport("cldapi.dll", ExactSpelling = true)]
        public static extern unsafe HRESULT CfGetSyncRootInfoByHandle(HANDLE FileHandle, CF_SYNC_ROOT_INFO_CLASS InfoClass, void* InfoBuffer, uint InfoBufferLength, [Optional] uint* ReturnedLength);

        public static unsafe HRESULT CfGetSyncRootInfoByHandle(SafeHandle FileHandle, CF_SYNC_ROOT_INFO_CLASS InfoClass, void* InfoBuffer, uint InfoBufferLength)
        {
            bool added = false;
            try
            {
                FileHandle.DangerousAddRef(ref added);
                return CfGetSyncRootInfoByHandle((HANDLE)FileHandle.DangerousGetHandle(), InfoClass, InfoBuffer, InfoBufferLength, null);
            }
            finally
            {
                if (added) FileHandle.DangerousRelease();
            }
        }

        [DllImport("cldapi.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern unsafe HRESULT CfGetSyncRootInfoByPath(string FilePath, CF_SYNC_ROOT_INFO_CLASS InfoClass, void* InfoBuffer, uint InfoBufferLength, uint* ReturnedLength);

        public static unsafe HRESULT CfGetSyncRootInfoByPath(string FilePath, CF_SYNC_ROOT_INFO_CLASS InfoClass, void* InfoBuffer, uint InfoBufferLength)
            => CfGetSyncRootInfoByPath(FilePath, InfoClass, InfoBuffer, InfoBufferLength, null);

        [DllImport("cldapi.dll", ExactSpelling = true)]
        private static extern unsafe HRESULT CfSetPinState(HANDLE FileHandle, CF_PIN_STATE PinState, CF_SET_PIN_FLAGS PinFlags, [Optional] global::System.Threading.NativeOverlapped* Overlapped);

        public static unsafe HRESULT CfSetPinState(SafeHandle FileHandle, CF_PIN_STATE PinState, CF_SET_PIN_FLAGS PinFlags)
        {
            bool added = false;
            try
            {
                FileHandle.DangerousAddRef(ref added);
                return CfSetPinState((HANDLE)FileHandle.DangerousGetHandle(), PinState, PinFlags, null);
            }
            finally
            {
                if (added) FileHandle.DangerousRelease();
            }
        }

        [DllImport("cldapi.dll", ExactSpelling = true)]
        private static extern unsafe HRESULT CfHydratePlaceholder(HANDLE FileHandle, long StartingOffset, long Length, CF_HYDRATE_FLAGS HydrateFlags, [Optional] global::System.Threading.NativeOverlapped* Overlapped);

        public static unsafe HRESULT CfHydratePlaceholder(SafeHandle FileHandle, long StartingOffset, long Length, CF_HYDRATE_FLAGS HydrateFlags)
        {
            bool added = false;
            try
            {
                FileHandle.DangerousAddRef(ref added);
                return CfHydratePlaceholder((HANDLE)FileHandle.DangerousGetHandle(), StartingOffset, Length, HydrateFlags, null);
            }
            finally
            {
                if (added) FileHandle.DangerousRelease();
            }
        }

        [DllImport("cldapi.dll", ExactSpelling = true)]
        private static extern unsafe HRESULT CfDehydratePlaceholder(HANDLE FileHandle, long StartingOffset, long Length, CF_DEHYDRATE_FLAGS DehydrateFlags, [Optional] global::System.Threading.NativeOverlapped* Overlapped);

        public static unsafe HRESULT CfDehydratePlaceholder(SafeHandle FileHandle, long StartingOffset, long Length, CF_DEHYDRATE_FLAGS DehydrateFlags)
        {
            bool added = false;
            try
            {
                FileHandle.DangerousAddRef(ref added);
                return CfDehydratePlaceholder((HANDLE)FileHandle.DangerousGetHandle(), StartingOffset, Length, DehydrateFlags, null);
            }
            finally
            {
                if (added) FileHandle.DangerousRelease();
            }
        }

        [DllImport("cldapi.dll", ExactSpelling = true)]
        private static extern unsafe HRESULT CfRevertPlaceholder(HANDLE FileHandle, CF_REVERT_FLAGS RevertFlags, [Optional] global::System.Threading.NativeOverlapped* Overlapped);

        public static unsafe HRESULT CfRevertPlaceholder(SafeHandle FileHandle, CF_REVERT_FLAGS RevertFlags)
        {
            bool added = false;
            try
            {
                FileHandle.DangerousAddRef(ref added);
                return CfRevertPlaceholder((HANDLE)FileHandle.DangerousGetHandle(), RevertFlags, null);
            }
            finally
            {
                if (added) FileHandle.DangerousRelease();
            }
        }

        [DllImport("cldapi.dll", ExactSpelling = true)]
        private static extern unsafe HRESULT CfSetInSyncState(HANDLE FileHandle, CF_IN_SYNC_STATE InSyncState, CF_SET_IN_SYNC_FLAGS InSyncFlags, [Optional] long* InSyncUsn);

        public static unsafe HRESULT CfSetInSyncState(SafeHandle FileHandle, CF_IN_SYNC_STATE InSyncState, CF_SET_IN_SYNC_FLAGS InSyncFlags)
        {
            bool added = false;
            try
            {
                FileHandle.DangerousAddRef(ref added);
                return CfSetInSyncState((HANDLE)FileHandle.DangerousGetHandle(), InSyncState, InSyncFlags, null);
            }
            finally
            {
                if (added) FileHandle.DangerousRelease();
            }
        }

        [DllImport("cldapi.dll", ExactSpelling = true)]
        public static extern unsafe HRESULT CfCreatePlaceholders(PCWSTR BaseDirectoryPath, CF_PLACEHOLDER_CREATE_INFO* PlaceholderArray, uint PlaceholderCount, CF_CREATE_FLAGS CreateFlags, [Optional] uint* EntriesProcessed);

        /// <summary>Creates the placeholders; each entry's Result is written back into the span.</summary>
        public static unsafe HRESULT CfCreatePlaceholders(string BaseDirectoryPath, Span<CF_PLACEHOLDER_CREATE_INFO> PlaceholderArray, CF_CREATE_FLAGS CreateFlags)
        {
            fixed (char* path = BaseDirectoryPath)
            fixed (CF_PLACEHOLDER_CREATE_INFO* array = PlaceholderArray)
            {
                uint processed;
                return CfCreatePlaceholders(new PCWSTR(path), array, (uint)PlaceholderArray.Length, CreateFlags, &processed);
            }
        }

        [DllImport("cldapi.dll", ExactSpelling = true)]
        public static extern HRESULT CfReportProviderProgress(CF_CONNECTION_KEY ConnectionKey, long TransferKey, long ProviderProgressTotal, long ProviderProgressCompleted);

        [DllImport("cldapi.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern unsafe HRESULT CfReportSyncStatus(string SyncRootPath, [Optional] CF_SYNC_STATUS* SyncStatus);

        public static unsafe HRESULT CfReportSyncStatus(string SyncRootPath, CF_SYNC_STATUS? SyncStatus)
        {
            CF_SYNC_STATUS status = SyncStatus.GetValueOrDefault();
            return CfReportSyncStatus(SyncRootPath, SyncStatus.HasValue ? &status : null);
        }

        /// <summary>Connects the sync root; the table ends with a CF_CALLBACK_TYPE_NONE entry, and its delegates must stay
        /// alive until CfDisconnectSyncRoot.</summary>
        [DllImport("cldapi.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern unsafe HRESULT CfConnectSyncRoot(string SyncRootPath, [In] CF_CALLBACK_REGISTRATION[] CallbackTable, [Optional] void* CallbackContext, CF_CONNECT_FLAGS ConnectFlags, out CF_CONNECTION_KEY ConnectionKey);

        [DllImport("cldapi.dll", ExactSpelling = true)]
        public static extern HRESULT CfDisconnectSyncRoot(CF_CONNECTION_KEY ConnectionKey);

        [DllImport("cldapi.dll", ExactSpelling = true)]
        public static extern HRESULT CfUpdateSyncProviderStatus(CF_CONNECTION_KEY ConnectionKey, CF_SYNC_PROVIDER_STATUS ProviderStatus);

        [DllImport("cldapi.dll", ExactSpelling = true)]
        public static extern HRESULT CfReportProviderProgress2(CF_CONNECTION_KEY ConnectionKey, long TransferKey, long RequestKey, long ProviderProgressTotal, long ProviderProgressCompleted, uint TargetSessionId);

        [DllImport("cldapi.dll", ExactSpelling = true)]
        public static extern void CfCloseHandle(HANDLE FileHandle);

        [DllImport("cldapi.dll", ExactSpelling = true)]
        public static extern BOOLEAN CfReferenceProtectedHandle(HANDLE ProtectedHandle);

        [DllImport("cldapi.dll", ExactSpelling = true)]
        public static extern void CfReleaseProtectedHandle(HANDLE ProtectedHandle);

        [DllImport("cldapi.dll", ExactSpelling = true)]
        public static extern HANDLE CfGetWin32HandleFromProtectedHandle(HANDLE ProtectedHandle);

        [DllImport("cldapi.dll", ExactSpelling = true)]
        public static extern CF_PLACEHOLDER_STATE CfGetPlaceholderStateFromAttributeTag(uint FileAttributes, uint ReparseTag);
    }
}
