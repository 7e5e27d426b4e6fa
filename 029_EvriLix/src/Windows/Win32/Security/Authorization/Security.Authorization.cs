/*
 * Declares managed counterparts of the Win32 trustee enumerations and the TRUSTEE_W structure, so
 * that a trustee can be described to native authorization calls or read back from them. TRUSTEE_W
 * ties the pieces together. TrusteeForm picks one TRUSTEE_FORM value that says how ptstrName is to
 * be read. TrusteeType classifies the account, and MultipleTrusteeOperation together with
 * pMultipleTrustee lets one trustee point at another. Because the struct holds raw pointers and is
 * read by native code, its field order must match the native layout, and the memory it points at
 * must stay valid while native code uses it.
 */
namespace Windows.Win32.Security.Authorization
{
    /// <inheritdoc cref="MULTIPLE_TRUSTEE_OPERATION" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum MULTIPLE_TRUSTEE_OPERATION
    {
        /// <summary>
        /// Zero is the default value, so a zero-initialized TRUSTEE_W asks for no chained trustee,
        /// and its pMultipleTrustee pointer is then null.
        /// </summary>
        NO_MULTIPLE_TRUSTEE = 0,
        TRUSTEE_IS_IMPERSONATE = 1,
    }

    /// <inheritdoc cref="SE_OBJECT_TYPE" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum SE_OBJECT_TYPE
    {
        SE_UNKNOWN_OBJECT_TYPE = 0,
        SE_FILE_OBJECT = 1,
        SE_SERVICE = 2,
        SE_PRINTER = 3,
        SE_REGISTRY_KEY = 4,
        SE_LMSHARE = 5,
        SE_KERNEL_OBJECT = 6,
        SE_WINDOW_OBJECT = 7,
        SE_DS_OBJECT = 8,
        SE_DS_OBJECT_ALL = 9,
        SE_PROVIDER_DEFINED_OBJECT = 10,
        SE_WMIGUID_OBJECT = 11,
        SE_REGISTRY_WOW64_32KEY = 12,
        SE_REGISTRY_WOW64_64KEY = 13,
    }

    /// <inheritdoc cref="TRUSTEE_FORM" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum TRUSTEE_FORM
    {
        /// <summary>
        /// Zero also makes TRUSTEE_IS_SID the form of a zero-initialized TRUSTEE_W, so ptstrName is
        /// taken as the SID form rather than the name form until TrusteeForm is set explicitly.
        /// </summary>
        TRUSTEE_IS_SID = 0,
        TRUSTEE_IS_NAME = 1,
        TRUSTEE_BAD_FORM = 2,
        TRUSTEE_IS_OBJECTS_AND_SID = 3,
        TRUSTEE_IS_OBJECTS_AND_NAME = 4,
    }

    /// <inheritdoc cref="TRUSTEE_TYPE" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum TRUSTEE_TYPE
    {
        TRUSTEE_IS_UNKNOWN = 0,
        TRUSTEE_IS_USER = 1,
        TRUSTEE_IS_GROUP = 2,
        TRUSTEE_IS_DOMAIN = 3,
        TRUSTEE_IS_ALIAS = 4,
        TRUSTEE_IS_WELL_KNOWN_GROUP = 5,
        TRUSTEE_IS_DELETED = 6,
        TRUSTEE_IS_INVALID = 7,
        TRUSTEE_IS_COMPUTER = 8,
    }

    /// <inheritdoc cref="TRUSTEE_W" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public unsafe partial struct TRUSTEE_W
    {
        /// <inheritdoc cref="Windows.Win32.Security.Authorization.TRUSTEE_W.pMultipleTrustee"/>
        public TRUSTEE_W* pMultipleTrustee;

        /// <inheritdoc cref="Windows.Win32.Security.Authorization.TRUSTEE_W.MultipleTrusteeOperation"/>
        public global::Windows.Win32.Security.Authorization.MULTIPLE_TRUSTEE_OPERATION MultipleTrusteeOperation;

        /// <inheritdoc cref="Windows.Win32.Security.Authorization.TRUSTEE_W.TrusteeForm"/>
        public global::Windows.Win32.Security.Authorization.TRUSTEE_FORM TrusteeForm;

        /// <inheritdoc cref="Windows.Win32.Security.Authorization.TRUSTEE_W.TrusteeType"/>
        public global::Windows.Win32.Security.Authorization.TRUSTEE_TYPE TrusteeType;

        /// <inheritdoc cref="Windows.Win32.Security.Authorization.TRUSTEE_W.ptstrName"/>
        public global::Windows.Win32.Foundation.PWSTR ptstrName;
    }
}
