using System;
using System.Runtime.InteropServices;

namespace EvriLix.SystemBase.WinApi.Data
{
    /// <summary>
    /// SHFILEINFO: what SHGetFileInfo fills in.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct Shfileinfo
    {
        public IntPtr HIcon;
        public int IIcon;
        public uint DwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string SzDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string SzTypeName;
    }
}
