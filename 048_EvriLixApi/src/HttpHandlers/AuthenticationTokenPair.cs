namespace EvriLix.Api.HttpHandlers
{
    /// <summary>
    /// The access token that authenticates API calls and the renewal token that gets the next one.
    /// </summary>
    public class AuthenticationTokenPair
    {
        public AuthenticationTokenPair(string token, string renewalToken)
        {
            Token = token;
            RenewalToken = renewalToken;
        }

        public string Token { get; }

        public string RenewalToken { get; }
    }
}
