/*
 * Message carrying the text of a user authentication error.
 */
namespace EvriLix.Onboarding.Login.Messages;

public class UserAuthenticationErrorMessage
{
    public string ErrorMessage { get; }

    public UserAuthenticationErrorMessage(string errorMessage)
    {
        ErrorMessage = errorMessage;
    }
}
