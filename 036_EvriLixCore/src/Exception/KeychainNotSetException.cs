namespace EvriLix.Core.Exception
{
    /// <summary>
    /// Thrown when a step needs the user's unlocked keychain and none is set.
    /// </summary>
    public class KeychainNotSetException : System.Exception
    {
    }
}
