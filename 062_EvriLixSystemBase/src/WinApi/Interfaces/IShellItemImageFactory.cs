using System;
using System.Runtime.InteropServices;
using EvriLix.SystemBase.WinApi.Data;

namespace EvriLix.SystemBase.WinApi.Interfaces
{
    /// <summary>
    /// The shell's icon and thumbnail source of a shell item; GetImage hands back an HBITMAP that
    /// the caller deletes.
    /// </summary>
    [ComImport]
    [Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellItemImageFactory
    {
        [PreserveSig]
        HResult GetImage([In] SIZE size, [In] SIIGBF flags, [Out] out IntPtr phbm);
    }
}
