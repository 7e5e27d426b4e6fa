namespace EvriLix.Data.Enums;

public enum LaunchCommand
{
	Start,
	OpenLocker,
	ConvertToLocker,
	/// <summary>
	/// MfaDeepLink is pinned to 98, so DeepLink becomes 99; the first three stay 0 to 2.
	/// </summary>
	MfaDeepLink = 98,
	DeepLink,
	/// <summary>
	/// The name the bootstrapper reads for MfaDeepLink: a running instance was handed the link that ends a second-factor check.
	/// </summary>
	DeepLinkReceived = MfaDeepLink
}
