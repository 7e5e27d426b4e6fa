/*
 * Sets or clears a shell item's last-sync-error property through the Windows property system.
 * Write opens the item by parsing name and requests a read-write store that holds only extrinsic
 * properties. It then sets the property, commits, releases both COM objects and sends an
 * update-item notification. SetError writes an empty value before the error value, while Clear
 * writes only the empty value. A failure to open the item throws from ThrowOnFailure.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.System.Com;
using Windows.Win32.System.Com.StructuredStorage;
using Windows.Win32.System.Variant;
using Windows.Win32.UI.Shell;
using Windows.Win32.UI.Shell.PropertiesSystem;
using EvriLix.Shared.Contracts;

namespace EvriLix.Shared;

// Writes the shell's "Last sync error" property, which shows a sync error badge on the item.
[SupportedOSPlatform("windows6.2")]
public sealed class SyncErrorBadgeWriter : ISyncErrorBadgeWriter
{
    /// <summary>
    /// Stored as a VT_UI4 value when an error is set.
    /// </summary>
    private const uint E_FAIL = 0x80004005;

    /// <summary>
    /// Resolved once on first use. With the default Lazy mode, a failed lookup throws from
    /// ThrowOnFailure and the exception is cached and rethrown on later calls.
    /// </summary>
    private static readonly Lazy<PROPERTYKEY> LastSyncErrorKey = new(() =>
    {
        PInvoke.PSGetPropertyKeyFromName("System.LastSyncError", out PROPERTYKEY key).ThrowOnFailure();
        return key;
    });

    public void SetError(string path)
    {
        // Clear first, so that a repeated SetError goes through an empty -> error transition.
        Write(path, value: default);
        Write(path, PropVariantFromUInt32(E_FAIL));
    }

    /// <summary>
    /// A default PROPVARIANT is VT_EMPTY, so this write removes the error value.
    /// </summary>
    public void Clear(string path) => Write(path, value: default);

    private static unsafe void Write(string path, PROPVARIANT value)
    {
        nint shellItemPtr;
        Guid shellItemGuid = typeof(IShellItem2).GUID;
        PInvoke.SHCreateItemFromParsingName(path, pbc: null, in shellItemGuid, out shellItemPtr).ThrowOnFailure();
        // GetObjectForIUnknown takes its own reference, so both the wrapper and the raw pointer
        // from the out parameter are released in the finally below.
        var shellItem = (IShellItem2)Marshal.GetObjectForIUnknown(shellItemPtr);
        try
        {
            // GPS_EXTRINSICPROPERTIESONLY writes to the property store kept apart from the file itself.
            Guid propertyStoreGuid = typeof(IPropertyStore).GUID;
            shellItem.GetPropertyStore(GETPROPERTYSTOREFLAGS.GPS_READWRITE | GETPROPERTYSTOREFLAGS.GPS_EXTRINSICPROPERTIESONLY, in propertyStoreGuid, out nint propertyStorePtr);
            var propertyStore = (IPropertyStore)Marshal.GetObjectForIUnknown(propertyStorePtr);
            try
            {
                PROPERTYKEY lastSyncErrorKey = LastSyncErrorKey.Value;
                propertyStore.SetValue(in lastSyncErrorKey, in value);
                propertyStore.Commit();
            }
            finally
            {
                Marshal.ReleaseComObject(propertyStore);
                // Releases the reference returned through the out pointer, separate from the
                // wrapper released just above.
                Marshal.Release(propertyStorePtr);
            }
        }
        finally
        {
            Marshal.ReleaseComObject(shellItem);
            Marshal.Release(shellItemPtr);
        }

        // Tell the shell the item changed so that it picks the new property up.
        ShellChangeNotify.NotifyChange(SHCNE_ID.SHCNE_UPDATEITEM, path);
    }

    /// <summary>
    /// Builds a PROPVARIANT by hand: the type tag is VT_UI4 and the value goes in the ulVal field
    /// of the nested union.
    /// </summary>
    private static unsafe PROPVARIANT PropVariantFromUInt32(uint value) => new()
    {
        Anonymous = new PROPVARIANT._Anonymous_e__Union
        {
            Anonymous = new PROPVARIANT._Anonymous_e__Union._Anonymous_e__Struct_unmanaged
            {
                vt = VARENUM.VT_UI4,
                Anonymous = new PROPVARIANT._Anonymous_e__Union._Anonymous_e__Struct_unmanaged._Anonymous_e__Union_unmanaged
                {
                    ulVal = value
                }
            }
        }
    };
}
