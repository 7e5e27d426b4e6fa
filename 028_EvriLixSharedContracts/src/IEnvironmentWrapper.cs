using System;

namespace EvriLix.Shared.Contracts
{
    /// <summary>
    /// Wraps environment lookups so that callers need not query Environment directly.
    /// </summary>
    public interface IEnvironmentWrapper
    {
        /// <summary>
        /// Alternative way to get the home directory.
        /// </summary>
        string GetUserFolder();

        /// <summary>
        /// Gets the current username, based on environment variables;
        /// wrapper function so that calling Environment myself is minimized.
        /// </summary>
        string GetUserName();
    }
}
