/*
 * Message saying whether a token check is running and for which login type; LoginViewModel turns
 * it into its busy flags, so a true check with the default None marks login busy, not sign-up.
 */
using EvriLix.Data.Enums;

namespace EvriLix.Onboarding.Login.Messages
{
    public class TokenCheckChanged
    {
        public bool IsChecking { get; private set; }

        public LoginType LoginType { get; private set; }

        public TokenCheckChanged(bool isChecking, LoginType loginType = LoginType.None)
        {
            IsChecking = isChecking;
            LoginType = loginType;
        }
    }
}
