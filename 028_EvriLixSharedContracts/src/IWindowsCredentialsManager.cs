/*
 * Reads, writes and deletes credentials keyed by application name; ReadCredential may return null.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IWindowsCredentialsManager
{
    Credential? ReadCredential(string applicationName);

    /// <summary>
    /// Persistence defaults to LocalMachine; the second overload adds a comment string.
    /// </summary>
    void WriteCredential(string applicationName, string userName, string password,
        CredentialPersistence persistence = CredentialPersistence.LocalMachine);

    void WriteCredential(string applicationName, string userName, string password,
        string comment, CredentialPersistence persistence = CredentialPersistence.LocalMachine);

    void DeleteCredential(string applicationName);
}
