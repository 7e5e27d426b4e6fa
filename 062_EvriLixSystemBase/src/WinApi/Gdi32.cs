using System;
using System.Runtime.InteropServices;

namespace EvriLix.SystemBase.WinApi
{
    /// <summary>
    /// The gdi32 call that frees the bitmaps the shell hands out.
    /// </summary>
    public static class Gdi32
    {
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteObject(IntPtr hObject);
    }
}
