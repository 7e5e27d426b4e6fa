namespace EvriLix.Shared.Data
{
    /// <summary>
    /// Defines types of credentials stored in the Windows Credentials.
    /// Matches the CRED_TYPE enumeration in wincred.h.
    /// <para>
    /// See: https://msdn.microsoft.com/en-us/library/windows/desktop/aa374804.aspx
    /// </para>
    /// </summary>
    public enum CredentialType
    {
        /// <summary>
        /// Values are explicit and must stay equal to the native CRED_TYPE numbers.
        /// </summary>
        Generic = 1,
        DomainPassword = 2,
        DomainCertificate = 3,
        DomainVisiblePassword = 4,
        GenericCertificate = 5,
        DomainExtended = 6,
        /// <summary>
        /// Maximum is 7, so MaximumEx evaluates to 1007.
        /// </summary>
        Maximum = 7,
        MaximumEx = Maximum + 1000
    }
}
