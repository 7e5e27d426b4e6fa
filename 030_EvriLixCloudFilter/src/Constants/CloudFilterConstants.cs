/*
 * Stores FileIdentity's unmanaged marshaled size in bytes, computed once when the class
 * initializes.
 */
using System.Runtime.InteropServices;
using EvriLix.Shared.Data;

namespace EvriLix.CloudFilter.Constants
{
    public static class CloudFilterConstants
    {
        public static readonly int FILE_IDENTITY_SIZE = Marshal.SizeOf<FileIdentity>();
    }
}
