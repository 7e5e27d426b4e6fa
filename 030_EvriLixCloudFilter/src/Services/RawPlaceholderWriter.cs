/*
 * Wraps the Windows Cloud Files placeholder calls so that a caller-supplied identity blob can be
 * written to an existing placeholder, attached while turning a plain file into a placeholder, or
 * set on a newly created empty placeholder. Each call turns a failing HRESULT into an exception.
 * Creation also tells the Shell that the parent directory changed.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared;

using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Storage.CloudFilters;
using Windows.Win32.Storage.FileSystem;
using Windows.Win32.UI.Shell;

namespace EvriLix.CloudFilter.Services;

internal class RawPlaceholderWriter : IRawPlaceholderWriter, Shared.Contracts.IRawPlaceholderWriter
{
    public void WriteRawIdentity(SafeHandle fileHandle, byte[] identityBytes)
    {
        // Only the identity blob is supplied. Metadata and dehydrate ranges are null and the flags
        // are zero, so the placeholder's identity is replaced and nothing else is requested.
        var hr = PInvoke.CfUpdatePlaceholder(
            fileHandle,
            null,
            identityBytes,
            null,
            0);
        hr.ThrowOnFailure();
    }

    public void ConvertToPlaceholderWithRawIdentity(SafeHandle fileHandle, byte[] identityBytes)
    {
        // The mark-in-sync flag records the converted file as already matching the cloud copy.
        var hr = PInvoke.CfConvertToPlaceholder(
            fileHandle,
            identityBytes,
            CF_CONVERT_FLAGS.CF_CONVERT_FLAG_MARK_IN_SYNC);
        hr.ThrowOnFailure();
    }

    public unsafe void CreatePlaceholderWithRawIdentity(string parentDir, string fileName, byte[] identityBytes)
    {
        // FILETIME value (100-ns intervals since 1601, UTC), shared by all four timestamps below.
        var nowFt = DateTimeOffset.UtcNow.ToFileTime();

        // Pinning keeps these addresses fixed while the native call reads them. The pointers are
        // valid only inside this block, so the call must stay in here.
        fixed (byte* pIdentity = identityBytes)
        fixed (char* pName = fileName)
        fixed (char* pParent = parentDir)
        {
            var info = new CF_PLACEHOLDER_CREATE_INFO
            {
                FileIdentity = pIdentity,
                FileIdentityLength = (uint)identityBytes.Length,
                RelativeFileName = new PCWSTR(pName),
                FsMetadata = new CF_FS_METADATA
                {
                    FileSize = 0,
                    BasicInfo = new FILE_BASIC_INFO
                    {
                        FileAttributes = (uint)FileAttributes.Normal,
                        CreationTime = nowFt,
                        LastWriteTime = nowFt,
                        LastAccessTime = nowFt,
                        ChangeTime = nowFt
                    }
                },
                Flags = CF_PLACEHOLDER_CREATE_FLAGS.CF_PLACEHOLDER_CREATE_FLAG_MARK_IN_SYNC
            };

            uint entriesProcessed;
            // Creates a single entry under parentDir, with fileName taken as relative to it.
            // Success is judged by the HRESULT.
            var hr = PInvoke.CfCreatePlaceholders(
                new PCWSTR(pParent),
                &info,
                1,
                CF_CREATE_FLAGS.CF_CREATE_FLAG_NONE,
                &entriesProcessed);
            hr.ThrowOnFailure();
        }

        // Reached only when creation did not throw, so the Shell refreshes only a directory that
        // really gained the placeholder.
        ShellChangeNotify.NotifyChange(SHCNE_ID.SHCNE_UPDATEDIR, parentDir);
    }
}
