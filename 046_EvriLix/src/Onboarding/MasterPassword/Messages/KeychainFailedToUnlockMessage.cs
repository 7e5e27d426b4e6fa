/*
 * Message carrying the error text when the keychain fails to unlock.
 */
namespace EvriLix.Onboarding.MasterPassword.Messages;

public class KeychainFailedToUnlockMessage
{
    public string Error { get; }
    public KeychainFailedToUnlockMessage(string error)
    {
        Error = error;
    }
}
