/*
 * Writes caller-supplied identity bytes to a file through the Windows Cloud Files API, either onto
 * an existing placeholder or by converting a file into a placeholder marked in sync. A failing
 * HRESULT is turned into an exception by ThrowOnFailure.
 */
using System.Runtime.InteropServices;
using Windows.Win32;
using Windows.Win32.Storage.CloudFilters;
using EvriLix.Shared.Contracts;

namespace EvriLix.CloudFilter;

internal class RawPlaceholderWriter : IRawPlaceholderWriter
{
    public void WriteRawIdentity(SafeHandle fileHandle, byte[] identityBytes)
    {
        // A null FsMetadata and an empty dehydrate range leave metadata and content as they are,
        // so only the stored identity is replaced.
        PInvoke.CfUpdatePlaceholder(
                fileHandle,
                FsMetadata: null,
                FileIdentity: identityBytes,
                DehydrateRangeArray: [],
                UpdateFlags: CF_UPDATE_FLAGS.CF_UPDATE_FLAG_NONE
            )
            .ThrowOnFailure();
    }

    public void ConvertToPlaceholderWithRawIdentity(SafeHandle fileHandle, byte[] identityBytes)
    {
        PInvoke.CfConvertToPlaceholder(
                fileHandle,
                FileIdentity: identityBytes,
                ConvertFlags: CF_CONVERT_FLAGS.CF_CONVERT_FLAG_MARK_IN_SYNC
            )
            .ThrowOnFailure();
    }
}
