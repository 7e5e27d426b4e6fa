/*
 * Empty message that the forgot-password flow publishes; the recovery key view model handles it by
 * showing itself.
 */
namespace EvriLix.Onboarding.MasterPassword.Messages
{
	public class MasterPasswordRecoveryRequestedMessage
	{
	}
}
