/*
 * Copies a managed string into COM task memory as null-terminated UTF-16. It is exposed as char*
 * or PCWSTR until disposed.
 */
using System;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;

namespace EvriLix.CloudFilter;

internal class UnmanagedString : SafeCoTaskMemory
{
    public UnmanagedString(string managedString) : base()
    {
        Ptr = Marshal.StringToCoTaskMemUni(managedString);
    }

    public unsafe char* Pointer
    {
        get
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName, "The memory was freed up.");
            }
            return (char*)Ptr;
        }
    }

    public static unsafe implicit operator char*(UnmanagedString instance)
    {
        return instance.Pointer;
    }

    public static unsafe implicit operator PCWSTR(UnmanagedString instance)
    {
        // Goes through Pointer, so this conversion also throws ObjectDisposedException after
        // disposal.
        return instance.Pointer;
    }
}
