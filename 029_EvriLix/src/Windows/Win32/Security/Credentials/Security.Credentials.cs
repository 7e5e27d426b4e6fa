/*
 * Declares managed counterparts of the Win32 credential-manager enumerations and of the
 * CREDENTIALW and CREDENTIAL_ATTRIBUTEW structures that native calls use to read or write stored
 * credentials. A CREDENTIALW carries its secret as a byte pointer plus CredentialBlobSize, and its
 * extra data as an Attributes pointer plus AttributeCount. Each pointer therefore means something
 * only together with its count, and the memory it points at is owned by whoever allocated it, not
 * by the struct. Type chooses how a record is interpreted and Persist chooses how long it lasts.
 * Field order and the uint width of every enum must stay as declared, because native code reads
 * these structs by layout.
 */
using System;

namespace Windows.Win32.Security.Credentials
{
    /// <inheritdoc cref="CRED_ENUMERATE_FLAGS" path="*"/>
    [Flags]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CRED_ENUMERATE_FLAGS : uint
    {
        /// <summary>
        /// The enum is marked Flags, so more bits could be OR-ed in, but 0x1 is the only bit named
        /// here. Passing 0 means no flag is set.
        /// </summary>
        CRED_ENUMERATE_ALL_CREDENTIALS = 0x1,
    }

    /// <inheritdoc cref="CRED_TYPE" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CRED_TYPE : uint
    {
        CRED_TYPE_GENERIC = 1,
        CRED_TYPE_DOMAIN_PASSWORD = 2,
        CRED_TYPE_DOMAIN_CERTIFICATE = 3,
        CRED_TYPE_DOMAIN_VISIBLE_PASSWORD = 4,
        CRED_TYPE_GENERIC_CERTIFICATE = 5,
        CRED_TYPE_DOMAIN_EXTENDED = 6,
        /// <summary>
        /// CRED_TYPE_MAXIMUM and CRED_TYPE_MAXIMUM_EX are bounds, not kinds of credential, so a
        /// real record's Type uses one of the values 1 through 6 above.
        /// </summary>
        CRED_TYPE_MAXIMUM = 7,
        CRED_TYPE_MAXIMUM_EX = 1007,
    }

    /// <inheritdoc cref="CRED_PERSIST" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CRED_PERSIST : uint
    {
        /// <summary>
        /// Persist is a plain enum, not a flag set, so exactly one of these four values applies. 0
        /// is what a zero-initialized CREDENTIALW carries.
        /// </summary>
        CRED_PERSIST_NONE = 0,
        CRED_PERSIST_SESSION = 1,
        CRED_PERSIST_LOCAL_MACHINE = 2,
        CRED_PERSIST_ENTERPRISE = 3,
    }

    /// <inheritdoc cref="CREDENTIAL_ATTRIBUTEW"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public partial struct CREDENTIAL_ATTRIBUTEW
    {
        /// <inheritdoc cref="Windows.Win32.Security.Credentials.CREDENTIAL_ATTRIBUTEW.Keyword"/>
        public global::Windows.Win32.Foundation.PWSTR Keyword;

        /// <inheritdoc cref="Windows.Win32.Security.Credentials.CREDENTIAL_ATTRIBUTEW.Flags"/>
        public uint Flags;

        /// <inheritdoc cref="Windows.Win32.Security.Credentials.CREDENTIAL_ATTRIBUTEW.ValueSize"/>
        public uint ValueSize;

        /// <inheritdoc cref="Windows.Win32.Security.Credentials.CREDENTIAL_ATTRIBUTEW.Value"/>
        public unsafe byte* Value;
    }

    /// <inheritdoc cref="CREDENTIALW"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public unsafe partial struct CREDENTIALW
    {
        /// <inheritdoc cref="Windows.Win32.Security.Credentials.CREDENTIALW.Flags"/>
        public global::Windows.Win32.Security.Credentials.CRED_FLAGS Flags;

        /// <inheritdoc cref="Windows.Win32.Security.Credentials.CREDENTIALW.Type"/>
        public global::Windows.Win32.Security.Credentials.CRED_TYPE Type;

        /// <inheritdoc cref="Windows.Win32.Security.Credentials.CREDENTIALW.TargetName"/>
        public global::Windows.Win32.Foundation.PWSTR TargetName;

        /// <inheritdoc cref="Windows.Win32.Security.Credentials.CREDENTIALW.Comment"/>
        public global::Windows.Win32.Foundation.PWSTR Comment;

        /// <inheritdoc cref="Windows.Win32.Security.Credentials.CREDENTIALW.LastWritten"/>
        public global::System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;

        /// <inheritdoc cref="Windows.Win32.Security.Credentials.CREDENTIALW.CredentialBlobSize"/>
        public uint CredentialBlobSize;

        /// <inheritdoc cref="Windows.Win32.Security.Credentials.CREDENTIALW.CredentialBlob"/>
        public byte* CredentialBlob;

        /// <inheritdoc cref="Windows.Win32.Security.Credentials.CREDENTIALW.Persist"/>
        public global::Windows.Win32.Security.Credentials.CRED_PERSIST Persist;

        /// <inheritdoc cref="Windows.Win32.Security.Credentials.CREDENTIALW.AttributeCount"/>
        public uint AttributeCount;

        /// <inheritdoc cref="Windows.Win32.Security.Credentials.CREDENTIALW.Attributes"/>
        public CREDENTIAL_ATTRIBUTEW* Attributes;

        /// <inheritdoc cref="Windows.Win32.Security.Credentials.CREDENTIALW.TargetAlias"/>
        public global::Windows.Win32.Foundation.PWSTR TargetAlias;

        /// <inheritdoc cref="Windows.Win32.Security.Credentials.CREDENTIALW.UserName"/>
        public global::Windows.Win32.Foundation.PWSTR UserName;
    }
}
