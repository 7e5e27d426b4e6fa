namespace EvriLix.Core.Authentication
{
    /// <summary>
    /// A stored token pair that signs the user in again (AuthenticationTokens).
    /// </summary>
    public interface IAuthenticationTokens
    {
        string AuthenticationToken { get; }

        string RenewalToken { get; }
    }
}
