namespace EvriLix.Shared.Data
{
    /// <summary>
    /// Defines types of persistence in Windows Credentials.
    /// Matches the CRED_PERSIST enumeration in wincred.h.
    /// <para>
    /// See: https://msdn.microsoft.com/en-us/library/windows/desktop/aa374804.aspx
    /// </para>
    /// </summary>
    public enum CredentialPersistence : uint
    {
        /// <summary>
        /// The credential persists for the life of the logon session.
        /// </summary>
        Session = 1,
        /// <summary>
        /// The credential persists across reboots of the current PC.
        /// </summary>
        LocalMachine = 2,
        /// <summary>
        /// The credential persists for all subsequent logon sessions.
        /// </summary>
        Enterprise = 3,
    }
}
