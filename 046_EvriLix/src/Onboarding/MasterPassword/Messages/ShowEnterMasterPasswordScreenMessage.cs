/*
 * Empty message that the password entry view model publishes from its Show method.
 */
namespace EvriLix.Onboarding.MasterPassword.Messages
{
	public class ShowEnterMasterPasswordScreenMessage
	{

	}
}
