using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace EvriLix.SystemBase.Utils
{
    /// <summary>
    /// Loads the native libraries that ship beside an assembly.
    /// </summary>
    public static class DllLoader
    {
        /// <summary>
        /// Loads the named library from the folder of the given assembly; null when it is not there or does not load.
        /// </summary>
        public static SafeDllHandle Init(Assembly assembly, string libraryName)
        {
            var path = Path.Combine(Path.GetDirectoryName(assembly.Location) ?? string.Empty, libraryName);

            return NativeLibrary.TryLoad(path, out var handle) ? new SafeDllHandle(handle) : null;
        }

        /// <summary>
        /// A loaded native library; closing the handle frees it.
        /// </summary>
        public sealed class SafeDllHandle : SafeHandle
        {
            public SafeDllHandle(IntPtr libraryHandle) : base(IntPtr.Zero, true)
            {
                SetHandle(libraryHandle);
            }

            public override bool IsInvalid => handle == IntPtr.Zero;

            protected override bool ReleaseHandle()
            {
                NativeLibrary.Free(handle);
                return true;
            }
        }
    }
}
