/*
 * Converts between the app's own status and exception types and the values and structures the
 * Windows Cloud Files API works with. CreateSyncStatus picks a user-facing message for a
 * SyncStatus and packs the code and message into an unmanaged CF_SYNC_STATUS block. That block is
 * owned by a SyncStatusBuffer, which the caller must Dispose. StatusFrom maps an exception to a
 * CfOperationStatus by its type. For external exceptions it falls back to the Win32 code carried
 * in the HRESULT, via HResultToOperationStatus. ResolveVolumePath joins a volume device name and a
 * volume-relative path into one normalized path.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Storage.CloudFilters;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Helpers.CloudFilter;

public static class CloudFilterHelper
{
    /// <summary>
    /// This is the high word of an HRESULT built from a Win32 error. HResultToOperationStatus
    /// compares the masked high word of an HRESULT against it before treating the low word as a
    /// Win32 code.
    /// </summary>
    public const int WIN_FACILITY = unchecked((int)0x80070000u);
    public const int HRESULT_OPERATION_CANCELLED_BY_THE_USER = unchecked((int)0x8007018EL);
    public const int HRESULT_NOT_A_CLOUD_FILE = unchecked((int)0x80070178L);
    public const int HRESULT_NOT_IN_SYNC = unchecked((int)0x80070179L);
    public const int HRESULT_METADATA_CORRUPT = unchecked((int)0x8007016BL);
    public const int HRESULT_MORE_DATA = unchecked((int)0x800700EAL);

    /// <summary>
    /// The caller owns the returned buffer and must dispose it. For None or any unlisted status the
    /// description is null, so no unmanaged memory is allocated and Pointer yields a null pointer.
    /// </summary>
    public static SyncStatusBuffer CreateSyncStatus(SyncStatus syncStatus)
    {
        string? description = syncStatus switch
        {
            SyncStatus.None                          => null,
            SyncStatus.EvriLixLocked              => "EvriLix is locked. Unlock it with Cloud Key to access your files.",
            SyncStatus.EvriLixNotRunning          => "EvriLix is not running.",
            SyncStatus.EvriLixFailedToInitialize  => "EvriLix failed to initialize. Refresh and try again.",
            SyncStatus.MoveToOtherDirectoryForbidden => "It is not possible to move items into this directory.",
            SyncStatus.SyncRootLockedForMigration    => "Migration is in progress. You can't modify your files until it is completed.",
            _                                        => null
        };

        // The enum value is cast straight to the Code field, so the numeric SyncStatus values are
        // what end up in CF_SYNC_STATUS.Code.
        return new SyncStatusBuffer((uint)syncStatus, description);
    }

    /// <summary>
    /// Resolves the full volume path based on the DOS name and the path relative to the volume root.
    /// </summary>
    /// <param name="volumeDosName">The volume's DOS name in the form of \Device\HarddiskVolume1.</param>
    /// <param name="volumeRelativePath">The path to resolve relative to the volume root.</param>
    /// <returns>The absolute path to the item.</returns>
    public static string ResolveVolumePath(string volumeDosName, string volumeRelativePath)
    {
        // Plain concatenation inserts no separator, so volumeRelativePath must begin with one.
        // GetFullPath then collapses any . and .. segments in the joined string.
        return Path.GetFullPath(volumeDosName + volumeRelativePath);
    }

    /// <summary>
    /// A utility function for translating exceptions to HRESULTs. Used in CfExecute operations
    /// on the client side to communicate failures to the CSP running within server process.
    /// </summary>
    /// <param name="ex">The exception to be translated.</param>
    /// <returns>A CfOperationStatus representing a CfAPI typed error.</returns>
    public static CfOperationStatus StatusFrom(Exception ex)
    {
        // Arms are tried top to bottom and the first match wins. TaskCanceledException derives
        // from OperationCanceledException, and COMException and Win32Exception derive from
        // ExternalException. An HttpRequestException whose status is neither NotFound nor
        // Unauthorized, including null, matches no arm and yields UNSUCCESSFUL.
        return ex switch
        {
            HttpRequestException { StatusCode: var status } when status == HttpStatusCode.NotFound     => CfOperationStatus.NETWORK_UNAVAILABLE,
            HttpRequestException { StatusCode: var status } when status == HttpStatusCode.Unauthorized => CfOperationStatus.AUTHENTICATION_FAILED,
            TaskCanceledException or RalveRiaOperationCanceledException or OperationCanceledException    => CfOperationStatus.REQUEST_CANCELED,
            UserKeyPairLockedException _                                                                => CfOperationStatus.AUTHENTICATION_FAILED,
            ConnectionFailureException or RalveRiaTimeoutException                                        => CfOperationStatus.NETWORK_UNAVAILABLE,
            PlaceholderMetadataCorruptException _                                                       => CfOperationStatus.METADATA_CORRUPT,
            InvalidFileMoveException _                                                                  => CfOperationStatus.INVALID_REQUEST,
            ItemMovedIntoReadOnlyShareLocationException _                                               => CfOperationStatus.READ_ONLY_VOLUME,
            PathTooLongException _                                                                      => CfOperationStatus.NOT_SUPPORTED,
            PermissionsException _                                                                      => CfOperationStatus.ACCESS_DENIED,
            SyncRootLockedForMigrationException _                                                       => CfOperationStatus.READ_ONLY_VOLUME,
            ExternalException externalException                                                         => HResultToOperationStatus(externalException.HResult),
            _                                                                                           => CfOperationStatus.UNSUCCESSFUL
        };
    }

    #region Private static functions

    /// <summary>
    /// Translates an HRESULT to the corresponding CfOperationStatus.
    /// If the HRESULT is not win32 an <see cref="CfOperationStatus.UNSUCCESSFUL"/> will be returned.
    /// </summary>
    private static CfOperationStatus HResultToOperationStatus(int hresult)
    {
        // Only process HRESULTs that are Win32 errors
        if ((hresult & unchecked((int)0xFFFF0000)) != WIN_FACILITY)
            return CfOperationStatus.UNSUCCESSFUL;

        // Only the low 16 bits carry the Win32 code. For example, an HRESULT of the form
        // 0x8007xxxx passes the check above and keeps xxxx, while one whose high word is 0x8004
        // returns UNSUCCESSFUL before reaching here.
        var win32Error = (WIN32_ERROR)(hresult & 0xFFFF);

        // Each listed cloud-file Win32 error maps to the CfOperationStatus of the matching name.
        // Any other Win32 code falls to UNSUCCESSFUL.
        return win32Error switch
        {
            WIN32_ERROR.ERROR_CLOUD_FILE_PROPERTY_BLOB_CHECKSUM_MISMATCH   => CfOperationStatus.PROPERTY_BLOB_CHECKSUM_MISMATCH,
            WIN32_ERROR.ERROR_CLOUD_FILE_SYNC_ROOT_METADATA_CORRUPT        => CfOperationStatus.SYNC_ROOT_METADATA_CORRUPT,
            WIN32_ERROR.ERROR_CLOUD_FILE_PROVIDER_NOT_RUNNING              => CfOperationStatus.PROVIDER_NOT_RUNNING,
            WIN32_ERROR.ERROR_CLOUD_FILE_METADATA_CORRUPT                  => CfOperationStatus.METADATA_CORRUPT,
            WIN32_ERROR.ERROR_CLOUD_FILE_METADATA_TOO_LARGE                => CfOperationStatus.METADATA_TOO_LARGE,
            WIN32_ERROR.ERROR_CLOUD_FILE_PROPERTY_BLOB_TOO_LARGE           => CfOperationStatus.PROPERTY_BLOB_TOO_LARGE,
            WIN32_ERROR.ERROR_CLOUD_FILE_TOO_MANY_PROPERTY_BLOBS           => CfOperationStatus.TOO_MANY_PROPERTY_BLOBS,
            WIN32_ERROR.ERROR_CLOUD_FILE_PROPERTY_VERSION_NOT_SUPPORTED    => CfOperationStatus.PROPERTY_VERSION_NOT_SUPPORTED,
            WIN32_ERROR.ERROR_NOT_A_CLOUD_FILE                             => CfOperationStatus.NOT_A_CLOUD_FILE,
            WIN32_ERROR.ERROR_CLOUD_FILE_NOT_IN_SYNC                       => CfOperationStatus.NOT_IN_SYNC,
            WIN32_ERROR.ERROR_CLOUD_FILE_ALREADY_CONNECTED                 => CfOperationStatus.ALREADY_CONNECTED,
            WIN32_ERROR.ERROR_CLOUD_FILE_NOT_SUPPORTED                     => CfOperationStatus.NOT_SUPPORTED,
            WIN32_ERROR.ERROR_CLOUD_FILE_INVALID_REQUEST                   => CfOperationStatus.INVALID_REQUEST,
            WIN32_ERROR.ERROR_CLOUD_FILE_READ_ONLY_VOLUME                  => CfOperationStatus.READ_ONLY_VOLUME,
            WIN32_ERROR.ERROR_CLOUD_FILE_CONNECTED_PROVIDER_ONLY           => CfOperationStatus.CONNECTED_PROVIDER_ONLY,
            WIN32_ERROR.ERROR_CLOUD_FILE_VALIDATION_FAILED                 => CfOperationStatus.VALIDATION_FAILED,
            WIN32_ERROR.ERROR_CLOUD_FILE_AUTHENTICATION_FAILED             => CfOperationStatus.AUTHENTICATION_FAILED,
            WIN32_ERROR.ERROR_CLOUD_FILE_INSUFFICIENT_RESOURCES            => CfOperationStatus.INSUFFICIENT_RESOURCES,
            WIN32_ERROR.ERROR_CLOUD_FILE_NETWORK_UNAVAILABLE               => CfOperationStatus.NETWORK_UNAVAILABLE,
            WIN32_ERROR.ERROR_CLOUD_FILE_UNSUCCESSFUL                      => CfOperationStatus.UNSUCCESSFUL,
            WIN32_ERROR.ERROR_CLOUD_FILE_NOT_UNDER_SYNC_ROOT               => CfOperationStatus.NOT_UNDER_SYNC_ROOT,
            WIN32_ERROR.ERROR_CLOUD_FILE_IN_USE                            => CfOperationStatus.IN_USE,
            WIN32_ERROR.ERROR_CLOUD_FILE_PINNED                            => CfOperationStatus.PINNED,
            WIN32_ERROR.ERROR_CLOUD_FILE_REQUEST_ABORTED                   => CfOperationStatus.REQUEST_ABORTED,
            WIN32_ERROR.ERROR_CLOUD_FILE_PROPERTY_CORRUPT                  => CfOperationStatus.PROPERTY_CORRUPT,
            WIN32_ERROR.ERROR_CLOUD_FILE_ACCESS_DENIED                     => CfOperationStatus.ACCESS_DENIED,
            WIN32_ERROR.ERROR_CLOUD_FILE_INCOMPATIBLE_HARDLINKS            => CfOperationStatus.INCOMPATIBLE_HARDLINKS,
            WIN32_ERROR.ERROR_CLOUD_FILE_PROPERTY_LOCK_CONFLICT            => CfOperationStatus.PROPERTY_LOCK_CONFLICT,
            WIN32_ERROR.ERROR_CLOUD_FILE_REQUEST_CANCELED                  => CfOperationStatus.REQUEST_CANCELED,
            WIN32_ERROR.ERROR_CLOUD_FILE_PROVIDER_TERMINATED               => CfOperationStatus.PROVIDER_TERMINATED,
            WIN32_ERROR.ERROR_NOT_A_CLOUD_SYNC_ROOT                        => CfOperationStatus.NOT_A_CLOUD_SYNC_ROOT,
            WIN32_ERROR.ERROR_CLOUD_FILE_REQUEST_TIMEOUT                   => CfOperationStatus.REQUEST_TIMEOUT,
            _ => CfOperationStatus.UNSUCCESSFUL
        };
    }
    #endregion

    /// <summary>
    /// This class wraps the CF_SYNC_STATUS structure and ensures all
    /// of its members are allocated and free'd at appropriate times.
    /// </summary>
    public sealed class SyncStatusBuffer : IDisposable
    {
        /// <summary>
        /// Points to one HGlobal block holding the CF_SYNC_STATUS header followed directly by the
        /// description text. It is IntPtr.Zero when nothing was allocated or after Dispose.
        /// </summary>
        private IntPtr _memory;
        /// <summary>
        /// Dispose sets this once, so Pointer throws afterwards and a second Dispose does nothing.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// This raw pointer into the unmanaged block is valid only until Dispose. It is a null
        /// pointer when the buffer was built without a description.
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

        /// <summary>
        /// Constructs the CF_SYNC_STATUS structure in unmanaged memory.
        /// </summary>
        public unsafe SyncStatusBuffer(uint code, string? description)
        {
            // The header size in bytes also becomes the description offset, because the text is
            // placed right after the header.
            uint structSize   = (uint)sizeof(CF_SYNC_STATUS);
            uint descLen      = 0;

            // With no description no block is allocated at all, so code is not written anywhere
            // and Pointer will return null.
            if (string.IsNullOrEmpty(description))
            {
                _memory = IntPtr.Zero;
                return;
            }

            // We use char because conceptually it is a WCHAR.
            descLen = (uint)((description.Length + 1) * sizeof(char));

            // For example, for "abc" descLen is (3 + 1) * 2 = 8 bytes including the terminator, so
            // totalSize is the header size plus 8.
            uint totalSize = structSize + descLen;
            // AllocHGlobal does not zero the memory, so every header field below is written
            // explicitly. The block belongs to this object until Dispose frees it with
            // FreeHGlobal.
            _memory = Marshal.AllocHGlobal((int)totalSize);

            // Fill in fields
            var syncStatus = (CF_SYNC_STATUS*)_memory;
            // StructSize covers the header plus the trailing description, not just
            // sizeof(CF_SYNC_STATUS).
            syncStatus->StructSize = totalSize;
            syncStatus->Code = code;
            // No device id is supplied, so its offset and length stay zero.
            syncStatus->DeviceIdOffset = 0;
            syncStatus->DeviceIdLength = 0;
            // Offsets count bytes from the start of the structure. That is why the copy below adds
            // DescriptionOffset to a byte pointer before casting to char.
            syncStatus->DescriptionOffset = structSize;
            // DescriptionLength is a byte count that includes the terminating null, not a
            // character count.
            syncStatus->DescriptionLength = descLen;

            // Copy strings (null-terminated)
            var destDesc = new Span<char>((char*)((byte*)syncStatus + syncStatus->DescriptionOffset), description.Length + 1);
            // The destination span is one char longer than the string, so the copy fits and leaves
            // the final slot for the terminator.
            description.AsSpan().CopyTo(destDesc);
            destDesc[description.Length] = '\0';
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                // A buffer built without a description never allocated, so there is nothing to
                // free.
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
