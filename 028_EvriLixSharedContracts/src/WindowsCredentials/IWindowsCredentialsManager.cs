/*
 * Reads, writes and deletes credentials keyed by application name, and ReadCredential returns a
 * nullable Credential. Writes take a user name and a password, optionally a comment, and default
 * persistence to CredentialPersistence.LocalMachine.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.WindowsCredentials;

public interface IWindowsCredentialsManager
{
    Credential? ReadCredential(string applicationName);

    void WriteCredential(
        string applicationName,
        string userName,
        string password,
        CredentialPersistence persistence = CredentialPersistence.LocalMachine
    );

    void WriteCredential(
        string applicationName,
        string userName,
        string password,
        string comment,
        CredentialPersistence persistence = CredentialPersistence.LocalMachine
    );

    void DeleteCredential(string applicationName);
}
