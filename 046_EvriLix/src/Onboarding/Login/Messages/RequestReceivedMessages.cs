/*
 * Message types for the login flow: an empty signal to show the login screen, and a token-check
 * state that carries a login type.
 */
using EvriLix.Data.Enums;

namespace EvriLix.Onboarding.Login.Messages
{
    public class ShowLoginScreenMessage { }

    public class TokenCheckMessage
    {
        public bool IsChecking { get; private set; }
        
        public LoginType LoginType { get; private set; }

        /// <summary>
        /// When no login type is passed, the message reports Direct.
        /// </summary>
        public TokenCheckMessage(bool isChecking, LoginType loginType = LoginType.Direct)
        {
            IsChecking = isChecking;
            LoginType = loginType;
        }
    }
}
