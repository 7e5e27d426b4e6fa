/*
 * Declares managed counterparts of core Win32 security types. These are the privilege attribute
 * bits, the LUID_AND_ATTRIBUTES pair that binds a privilege identifier to those bits, and
 * SECURITY_ATTRIBUTES, which hands a descriptor pointer, its length and an inheritance choice to
 * native calls. The file also covers the ACL header and the bit set that selects which parts of a
 * security descriptor a call reads or writes. Field order and field widths follow the native
 * layout, so none of them may be reordered or resized.
 */
using System;

namespace Windows.Win32.Security
{
    /// <inheritdoc cref="TOKEN_PRIVILEGES_ATTRIBUTES" path="*"/>
    [Flags]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum TOKEN_PRIVILEGES_ATTRIBUTES : uint
    {
        /// <summary>
        /// Each value is a single bit, so values combine with OR. For example, ENABLED_BY_DEFAULT
        /// 0x1 plus ENABLED 0x2 gives 0x3. Note that ENABLED is 0x2, not 0x1.
        /// </summary>
        SE_PRIVILEGE_ENABLED = 0x00000002,
        SE_PRIVILEGE_ENABLED_BY_DEFAULT = 0x00000001,
        SE_PRIVILEGE_REMOVED = 0x00000004,
        /// <summary>
        /// 0x80000000 is the top bit of a 32-bit value. It fits here only because the enum's
        /// underlying type is uint rather than int.
        /// </summary>
        SE_PRIVILEGE_USED_FOR_ACCESS = 0x80000000,
    }

    /// <inheritdoc cref="LUID_AND_ATTRIBUTES"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public partial struct LUID_AND_ATTRIBUTES
    {
        /// <inheritdoc cref="Windows.Win32.Security.LUID_AND_ATTRIBUTES.Luid"/>
        public global::Windows.Win32.Foundation.LUID Luid;

        /// <inheritdoc cref="Windows.Win32.Security.LUID_AND_ATTRIBUTES.Attributes"/>
        public global::Windows.Win32.Security.TOKEN_PRIVILEGES_ATTRIBUTES Attributes;
    }

    /// <inheritdoc cref="SECURITY_ATTRIBUTES"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public partial struct SECURITY_ATTRIBUTES
    {
        /// <inheritdoc cref="Windows.Win32.Security.SECURITY_ATTRIBUTES.nLength"/>
        public uint nLength;

        /// <inheritdoc cref="Windows.Win32.Security.SECURITY_ATTRIBUTES.lpSecurityDescriptor"/>
        public unsafe void* lpSecurityDescriptor;

        /// <inheritdoc cref="Windows.Win32.Security.SECURITY_ATTRIBUTES.bInheritHandle"/>
        public global::Windows.Win32.Foundation.BOOL bInheritHandle;
    }

    /// <inheritdoc cref="ACL"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public partial struct ACL
    {
        /// <inheritdoc cref="Windows.Win32.Security.ACL.AclRevision"/>
        public byte AclRevision;

        /// <inheritdoc cref="Windows.Win32.Security.ACL.Sbz1"/>
        public byte Sbz1;

        /// <inheritdoc cref="Windows.Win32.Security.ACL.AclSize"/>
        public ushort AclSize;

        /// <inheritdoc cref="Windows.Win32.Security.ACL.AceCount"/>
        public ushort AceCount;

        /// <inheritdoc cref="Windows.Win32.Security.ACL.Sbz2"/>
        public ushort Sbz2;
    }

    /// <inheritdoc cref="OBJECT_SECURITY_INFORMATION" path="*"/>
    [Flags]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum OBJECT_SECURITY_INFORMATION : uint
    {
        ATTRIBUTE_SECURITY_INFORMATION = 0x00000020,
        BACKUP_SECURITY_INFORMATION = unchecked((uint)0x00010000),
        /// <summary>
        /// The bits that name descriptor parts sit in the low byte: OWNER 0x1, GROUP 0x2, DACL 0x4,
        /// SACL 0x8, LABEL 0x10, ATTRIBUTE 0x20 and SCOPE 0x40. A request for owner and DACL is
        /// therefore 0x1 | 0x4 = 0x5.
        /// </summary>
        DACL_SECURITY_INFORMATION = 0x00000004,
        GROUP_SECURITY_INFORMATION = 0x00000002,
        LABEL_SECURITY_INFORMATION = 0x00000010,
        OWNER_SECURITY_INFORMATION = 0x00000001,
        /// <summary>
        /// The PROTECTED and UNPROTECTED bits for the DACL and SACL sit in the top nibble, apart
        /// from the part-selecting bits. Both kinds can therefore be OR-ed into one value, e.g.
        /// DACL 0x4 | PROTECTED_DACL 0x80000000 = 0x80000004.
        /// </summary>
        PROTECTED_DACL_SECURITY_INFORMATION = unchecked((uint)0x80000000),
        PROTECTED_SACL_SECURITY_INFORMATION = 0x40000000,
        SACL_SECURITY_INFORMATION = 0x00000008,
        SCOPE_SECURITY_INFORMATION = unchecked((uint)0x00000040),
        UNPROTECTED_DACL_SECURITY_INFORMATION = 0x20000000,
        UNPROTECTED_SACL_SECURITY_INFORMATION = 0x10000000,
    }
}
