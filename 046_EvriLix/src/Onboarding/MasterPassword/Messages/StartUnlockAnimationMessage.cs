namespace EvriLix.Onboarding.MasterPassword.Messages
{
	/// <summary>
	/// Message to start the unlocking animation
	/// </summary>
	public class StartUnlockAnimationMessage
	{

	}
}
