namespace EvriLix.Onboarding.MasterPassword.Messages
{
	/// <summary>
	/// Message class used to request a switch to the ChangeMasterPasswordView screen
	/// </summary>
	public sealed class ShowCreateMasterPasswordScreen
	{

	}
}
