/*
 * Empty message; the password entry view model handles it by starting the forgot-password flow.
 */
namespace EvriLix.Onboarding.MasterPassword.Messages
{
	public class ForgotMasterPassMessage
	{

	}
}
