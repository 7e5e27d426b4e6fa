namespace EvriLix.Onboarding.MasterPassword.Messages
{
	/// <summary>
	/// Message to notify that the current user email changed
	/// </summary>
	public class NotifyOfUserEmailChangedMessage
	{
		/// <summary>
		/// Public field copied straight into AccountEmail by the handler.
		/// </summary>
		public string AccountEmail;

		public NotifyOfUserEmailChangedMessage(string accountEmail)
		{
			AccountEmail = accountEmail;
		}
	}
}
