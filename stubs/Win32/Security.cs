// Stand-in for the CsWin32-generated Windows.Win32 surface (Microsoft.Windows.CsWin32, not served) that AclHelper
// calls: GetKernelObjectSecurity and SetKernelObjectSecurity (ADVAPI32) with PSECURITY_DESCRIPTOR, as plain DllImport
// declarations with the generator's SafeHandle overloads.
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;
using Windows.Win32.Security;

namespace Windows.Win32
{
    public static partial class PInvoke
    {
        [DllImport("ADVAPI32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern BOOL GetKernelObjectSecurity(nint Handle, uint RequestedInformation, PSECURITY_DESCRIPTOR pSecurityDescriptor, uint nLength, out uint lpnLengthNeeded);

        public static BOOL GetKernelObjectSecurity(SafeHandle Handle, uint RequestedInformation, PSECURITY_DESCRIPTOR pSecurityDescriptor, uint nLength, out uint lpnLengthNeeded)
        {
            bool added = false;
            try
            {
                Handle.DangerousAddRef(ref added);
                return GetKernelObjectSecurity(Handle.DangerousGetHandle(), RequestedInformation, pSecurityDescriptor, nLength, out lpnLengthNeeded);
            }
            finally
            {
                if (added) Handle.DangerousRelease();
            }
        }

        [DllImport("ADVAPI32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern BOOL SetKernelObjectSecurity(nint Handle, OBJECT_SECURITY_INFORMATION SecurityInformation, PSECURITY_DESCRIPTOR SecurityDescriptor);

        public static BOOL SetKernelObjectSecurity(SafeHandle Handle, OBJECT_SECURITY_INFORMATION SecurityInformation, PSECURITY_DESCRIPTOR SecurityDescriptor)
        {
            bool added = false;
            try
            {
                Handle.DangerousAddRef(ref added);
                return SetKernelObjectSecurity(Handle.DangerousGetHandle(), SecurityInformation, SecurityDescriptor);
            }
            finally
            {
                if (added) Handle.DangerousRelease();
            }
        }
    }
}

namespace Windows.Win32.Security
{
    public unsafe readonly partial struct PSECURITY_DESCRIPTOR
    {
        public readonly void* Value;
        public PSECURITY_DESCRIPTOR(void* value) => this.Value = value;
    }
}
