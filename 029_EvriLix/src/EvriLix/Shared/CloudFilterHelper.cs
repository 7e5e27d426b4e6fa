/*
 * Translates the app's state and failures into what the Windows Cloud Filter API expects.
 * CreateSyncStatus picks a user-facing message for a SyncStatus and packs code and message into an
 * unmanaged CF_SYNC_STATUS block owned by SyncStatusBuffer until Dispose. StatusFrom maps
 * exceptions to CfOperationStatus, first by exception type and, for ExternalException, by
 * unpacking the Win32 code from its HRESULT in HResultToOperationStatus. ResolveVolumePath joins a
 * volume name and a volume-relative path into a LocalPath.
 */
using System.Net;
using System.Runtime.InteropServices;
using EvriLix.Shared.Data;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Storage.CloudFilters;

namespace EvriLix.Shared;

public static class CloudFilterHelper
{
    /// <summary>
    /// The high word of a failing HRESULT from the Win32 facility; HResultToOperationStatus masks
    /// an HRESULT's high 16 bits and compares them with this.
    /// </summary>
    public const int WIN_FACILITY = unchecked((int)0x80070000);

    /// <summary>
    /// Each of these carries a Win32 error code in its low word under the same 0x8007 high word.
    /// </summary>
    public const int HRESULT_OPERATION_CANCELLED_BY_THE_USER = unchecked((int)0x8007018E);
    public const int HRESULT_NOT_A_CLOUD_FILE = unchecked((int)0x80070178);
    public const int HRESULT_NOT_IN_SYNC = unchecked((int)0x80070179);
    public const int HRESULT_METADATA_CORRUPT = unchecked((int)0x8007016B);
    public const int HRESULT_MORE_DATA = unchecked((int)0x800700EA);
    public const int HRESULT_IN_USE = unchecked((int)0x80070187);
    public const int HRESULT_INVALID_REQUEST = unchecked((int)0x8007017C);

    /// <summary>
    /// The numeric SyncStatus value becomes the status code; states without a message yield a
    /// buffer that holds no memory.
    /// </summary>
    public static SyncStatusBuffer CreateSyncStatus(SyncStatus syncStatus)
    {
        var description = syncStatus switch
        {
            SyncStatus.Locked => "EvriLix is locked. Unlock it with Cloud Key to access your files.",
            SyncStatus.NlUnavailable => "EvriLix is not running.",
            SyncStatus.InitFailed => "EvriLix failed to initialize. Refresh and try again.",
            SyncStatus.SharedFolderMigration => "It is not possible to move items into this directory.",
            SyncStatus.ProtectionMigration => "Migration is in progress. You can't modify your files until it is completed.",
            _ => null
        };

        // The returned buffer owns unmanaged memory, so the caller has to dispose it.
        return new SyncStatusBuffer((uint)syncStatus, description);
    }

    /// <summary>
    /// Plain concatenation inserts no separator, so "C:" plus "\dir\file" gives "C:\dir\file" only
    /// because the relative part starts with a backslash.
    /// </summary>
    public static LocalPath ResolveVolumePath(string volumeDosName, string volumeRelativePath)
    {
        return LocalPath.Parse(volumeDosName + volumeRelativePath);
    }

    /// <summary>
    /// Arms are tried top to bottom, so specific types must stay above ExternalException and the
    /// discard. An HttpRequestException with any status other than 401 or 404 falls through to
    /// STATUS_CLOUD_FILE_UNSUCCESSFUL.
    /// </summary>
    public static CfOperationStatus StatusFrom(Exception ex) => ex switch
    {
        HttpRequestException httpEx when httpEx.StatusCode is HttpStatusCode.Unauthorized
            => CfOperationStatus.STATUS_CLOUD_FILE_AUTHENTICATION_FAILED,
        HttpRequestException httpEx when httpEx.StatusCode is HttpStatusCode.NotFound
            => CfOperationStatus.STATUS_CLOUD_FILE_NETWORK_UNAVAILABLE,
        TaskCanceledException or RalveRiaOperationCanceledException or OperationCanceledException
            => CfOperationStatus.STATUS_CLOUD_FILE_REQUEST_CANCELED,
        UserKeyPairLockedException
            => CfOperationStatus.STATUS_CLOUD_FILE_AUTHENTICATION_FAILED,
        ConnectionFailureException or RalveRiaTimeoutException
            => CfOperationStatus.STATUS_CLOUD_FILE_NETWORK_UNAVAILABLE,
        PlaceholderMetadataCorruptException
            => CfOperationStatus.STATUS_CLOUD_FILE_METADATA_CORRUPT,
        InvalidFileMoveException
            => CfOperationStatus.STATUS_CLOUD_FILE_INVALID_REQUEST,
        ItemMovedIntoReadOnlyShareLocationException
            => CfOperationStatus.STATUS_CLOUD_FILE_READ_ONLY_VOLUME,
        PathTooLongException
            => CfOperationStatus.STATUS_CLOUD_FILE_NOT_SUPPORTED,
        PermissionsException
            => CfOperationStatus.STATUS_CLOUD_FILE_ACCESS_DENIED,
        SyncRootLockedForMigrationException
            => CfOperationStatus.STATUS_CLOUD_FILE_READ_ONLY_VOLUME,
        ExternalException externalException => HResultToOperationStatus(externalException.HResult),
        _ => CfOperationStatus.STATUS_CLOUD_FILE_UNSUCCESSFUL,
    };

    /// <summary>
    /// Recovers a Win32 error code from an HRESULT and maps it to the matching cloud-file status;
    /// codes outside the list give STATUS_CLOUD_FILE_UNSUCCESSFUL.
    /// </summary>
    private static CfOperationStatus HResultToOperationStatus(int hresult)
    {
        // Anything without the 0x8007 high word, such as 0x80004005, cannot hold a Win32 code and
        // is reported as unsuccessful.
        if ((hresult & unchecked((int)0xFFFF0000)) != WIN_FACILITY)
        {
            return CfOperationStatus.STATUS_CLOUD_FILE_UNSUCCESSFUL;
        }

        // For HRESULT_NOT_A_CLOUD_FILE, 0x80070178, the low word 0x0178 is the Win32 code looked
        // up below.
        var hresultWideStatus = (WIN32_ERROR)(hresult & 0xFFFF);

        return hresultWideStatus switch
        {
            WIN32_ERROR.ERROR_CLOUD_FILE_PROPERTY_BLOB_CHECKSUM_MISMATCH
                => CfOperationStatus.STATUS_CLOUD_FILE_PROPERTY_BLOB_CHECKSUM_MISMATCH,
            WIN32_ERROR.ERROR_CLOUD_FILE_SYNC_ROOT_METADATA_CORRUPT
                => CfOperationStatus.STATUS_CLOUD_FILE_SYNC_ROOT_METADATA_CORRUPT,
            WIN32_ERROR.ERROR_CLOUD_FILE_PROVIDER_NOT_RUNNING
                => CfOperationStatus.STATUS_CLOUD_FILE_PROVIDER_NOT_RUNNING,
            WIN32_ERROR.ERROR_CLOUD_FILE_METADATA_CORRUPT
                => CfOperationStatus.STATUS_CLOUD_FILE_METADATA_CORRUPT,
            WIN32_ERROR.ERROR_CLOUD_FILE_METADATA_TOO_LARGE
                => CfOperationStatus.STATUS_CLOUD_FILE_METADATA_TOO_LARGE,

            WIN32_ERROR.ERROR_CLOUD_FILE_PROPERTY_BLOB_TOO_LARGE
                => CfOperationStatus.STATUS_CLOUD_FILE_PROPERTY_BLOB_TOO_LARGE,
            WIN32_ERROR.ERROR_CLOUD_FILE_TOO_MANY_PROPERTY_BLOBS
                => CfOperationStatus.STATUS_CLOUD_FILE_TOO_MANY_PROPERTY_BLOBS,

            WIN32_ERROR.ERROR_CLOUD_FILE_PROPERTY_VERSION_NOT_SUPPORTED
                => CfOperationStatus.STATUS_CLOUD_FILE_PROPERTY_VERSION_NOT_SUPPORTED,
            WIN32_ERROR.ERROR_NOT_A_CLOUD_FILE
                => CfOperationStatus.STATUS_NOT_A_CLOUD_FILE,
            WIN32_ERROR.ERROR_CLOUD_FILE_NOT_IN_SYNC
                => CfOperationStatus.STATUS_CLOUD_FILE_NOT_IN_SYNC,
            WIN32_ERROR.ERROR_CLOUD_FILE_ALREADY_CONNECTED
                => CfOperationStatus.STATUS_CLOUD_FILE_ALREADY_CONNECTED,
            WIN32_ERROR.ERROR_CLOUD_FILE_NOT_SUPPORTED
                => CfOperationStatus.STATUS_CLOUD_FILE_NOT_SUPPORTED,
            WIN32_ERROR.ERROR_CLOUD_FILE_INVALID_REQUEST
                => CfOperationStatus.STATUS_CLOUD_FILE_INVALID_REQUEST,
            WIN32_ERROR.ERROR_CLOUD_FILE_READ_ONLY_VOLUME
                => CfOperationStatus.STATUS_CLOUD_FILE_READ_ONLY_VOLUME,

            WIN32_ERROR.ERROR_CLOUD_FILE_CONNECTED_PROVIDER_ONLY
                => CfOperationStatus.STATUS_CLOUD_FILE_CONNECTED_PROVIDER_ONLY,
            WIN32_ERROR.ERROR_CLOUD_FILE_VALIDATION_FAILED
                => CfOperationStatus.STATUS_CLOUD_FILE_VALIDATION_FAILED,

            WIN32_ERROR.ERROR_CLOUD_FILE_AUTHENTICATION_FAILED
                => CfOperationStatus.STATUS_CLOUD_FILE_AUTHENTICATION_FAILED,
            WIN32_ERROR.ERROR_CLOUD_FILE_INSUFFICIENT_RESOURCES
                => CfOperationStatus.STATUS_CLOUD_FILE_INSUFFICIENT_RESOURCES,
            WIN32_ERROR.ERROR_CLOUD_FILE_NETWORK_UNAVAILABLE
                => CfOperationStatus.STATUS_CLOUD_FILE_NETWORK_UNAVAILABLE,
            WIN32_ERROR.ERROR_CLOUD_FILE_UNSUCCESSFUL
                => CfOperationStatus.STATUS_CLOUD_FILE_UNSUCCESSFUL,

            WIN32_ERROR.ERROR_CLOUD_FILE_NOT_UNDER_SYNC_ROOT
                => CfOperationStatus.STATUS_CLOUD_FILE_NOT_UNDER_SYNC_ROOT,
            WIN32_ERROR.ERROR_CLOUD_FILE_IN_USE
                => CfOperationStatus.STATUS_CLOUD_FILE_IN_USE,
            WIN32_ERROR.ERROR_CLOUD_FILE_PINNED
                => CfOperationStatus.STATUS_CLOUD_FILE_PINNED,
            WIN32_ERROR.ERROR_CLOUD_FILE_REQUEST_ABORTED
                => CfOperationStatus.STATUS_CLOUD_FILE_REQUEST_ABORTED,
            WIN32_ERROR.ERROR_CLOUD_FILE_PROPERTY_CORRUPT
                => CfOperationStatus.STATUS_CLOUD_FILE_PROPERTY_CORRUPT,
            WIN32_ERROR.ERROR_CLOUD_FILE_ACCESS_DENIED
                => CfOperationStatus.STATUS_CLOUD_FILE_ACCESS_DENIED,
            WIN32_ERROR.ERROR_CLOUD_FILE_INCOMPATIBLE_HARDLINKS
                => CfOperationStatus.STATUS_CLOUD_FILE_INCOMPATIBLE_HARDLINKS,
            WIN32_ERROR.ERROR_CLOUD_FILE_PROPERTY_LOCK_CONFLICT
                => CfOperationStatus.STATUS_CLOUD_FILE_PROPERTY_LOCK_CONFLICT,
            WIN32_ERROR.ERROR_CLOUD_FILE_REQUEST_CANCELED
                => CfOperationStatus.STATUS_CLOUD_FILE_REQUEST_CANCELED,
            WIN32_ERROR.ERROR_CLOUD_FILE_PROVIDER_TERMINATED
                => CfOperationStatus.STATUS_CLOUD_FILE_PROVIDER_TERMINATED,
            WIN32_ERROR.ERROR_NOT_A_CLOUD_SYNC_ROOT
                => CfOperationStatus.STATUS_NOT_A_CLOUD_SYNC_ROOT,
            WIN32_ERROR.ERROR_CLOUD_FILE_REQUEST_TIMEOUT
                => CfOperationStatus.STATUS_CLOUD_FILE_REQUEST_TIMEOUT,
            _
                => CfOperationStatus.STATUS_CLOUD_FILE_UNSUCCESSFUL,
        };
    }

    /// <summary>
    /// Owns one unmanaged CF_SYNC_STATUS block with its description string stored inline after the
    /// fixed fields, located by the struct's offset and length fields.
    /// </summary>
    public sealed class SyncStatusBuffer : IDisposable
    {
        /// <summary>
        /// Zero when no description was given, so Pointer then returns null.
        /// </summary>
        private nint _memory;
        private bool _disposed;

        /// <summary>
        /// The pointer stays valid only until Dispose, after which reading it throws.
        /// </summary>
        public unsafe CF_SYNC_STATUS* Pointer
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(nameof(SyncStatusBuffer));

                return (CF_SYNC_STATUS*)_memory;
            }
        }

        public unsafe SyncStatusBuffer(uint code, string? description)
        {
            var defaultFieldsSize = (uint)sizeof(CF_SYNC_STATUS);
            var descriptionSize = 0u;
            // A null or empty description skips allocation entirely instead of building a status
            // with no text.
            if (string.IsNullOrEmpty(description))
            {
                _memory = IntPtr.Zero;
                return;
            }
            else
            {
                // Byte length of the UTF-16 text plus terminator: "EvriLix is not running." has 23
                // characters, so (23 + 1) × 2 = 48 bytes.
                descriptionSize = (uint)((description.Length + 1) * 2);
            }

            // No device id is written, so its offset and length stay zero.
            var deviceIdSize = 0u;
            var descriptionOffset = defaultFieldsSize;
            var deviceIdOffset = 0u;

            // The description sits directly after the fixed fields, so the block is
            // sizeof(CF_SYNC_STATUS) plus the description bytes.
            var totalSize = defaultFieldsSize + descriptionSize;

            _memory = Marshal.AllocHGlobal((int)totalSize);

            var ptr = (CF_SYNC_STATUS*)_memory;
            // StructSize covers the whole block including the inline description, not just the
            // fixed fields.
            ptr->StructSize = totalSize;
            ptr->Code = code;
            ptr->DeviceIdOffset = deviceIdOffset;
            ptr->DeviceIdLength = deviceIdSize;
            ptr->DescriptionOffset = descriptionOffset;
            ptr->DescriptionLength = descriptionSize;

            // The span starts at the block base plus DescriptionOffset and covers the text and its
            // terminator.
            var descriptionSpan = new Span<char>((void*)(ptr->DescriptionOffset + _memory), description.Length + 1);
            description.AsSpan().CopyTo(descriptionSpan);
            // The terminator is written explicitly because AllocHGlobal does not zero memory.
            descriptionSpan[description.Length] = '\0';
        }

        /// <summary>
        /// Calls after the first do nothing, so the memory is freed at most once.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                if (_memory != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(_memory);
                    _memory = IntPtr.Zero;
                }

                _disposed = true;
            }
        }
    }
}
