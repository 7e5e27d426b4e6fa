/*
 * Message carrying the error text when password creation fails.
 */
namespace EvriLix.Onboarding.MasterPassword.Messages;

public class PasswordCreationFailedMessage
{
    public string Error { get; }
    public PasswordCreationFailedMessage(string error)
    {
        Error = error;
    }
}
