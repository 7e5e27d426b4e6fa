/*
 * Holds one stored credential's type, application name, user name, password and comment, each set
 * once by the constructor and read-only afterwards.
 */
namespace EvriLix.Shared.Data
{
    public sealed class Credential
    {
        /// <summary>
        /// Stores each argument as given, with no null or empty checks.
        /// </summary>
        public Credential(CredentialType credentialType, string applicationName, string userName, string password, string comment)
        {
            ApplicationName = applicationName;
            UserName = userName;
            Password = password;
            CredentialType = credentialType;
            Comment = comment;
        }

        public CredentialType CredentialType { get; }

        public string ApplicationName { get; }
        
        public string UserName { get; }
        
        public string Password { get; }
        
        public string Comment { get; }
    }
}
